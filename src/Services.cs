using System;
using System.Linq;
using System.Xml.Linq;
using CvEntitiesMsg;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Services
{
    public enum Severity
    {
        eVerbose
    }

    // writes one line a message on standard output
    public class Logger
    {
        public void Write(Severity severity, string message)
        {
            Console.WriteLine($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {severity} {message}");
        }
    }

    public class WorkflowClientResult
    {
        public ClientEntity client;
    }

    // the CommServ database as the workflow controller reads it
    public interface IWorkflowDbContext
    {
        WorkflowClientResult getClientForWorkflow(WorkflowEntity workflow, int userId, bool promptAdmin);
    }

    public interface IXMLMessageHelperService
    {
        ProcessingInfoBase ConvertToObject(string xml, out Type msgType, bool ignoreCase);
    }

    public class XMLMessageHelperService : IXMLMessageHelperService
    {
        // the message class is the one named by the root element; null when no message has that name
        public ProcessingInfoBase ConvertToObject(string xml, out Type msgType, bool ignoreCase)
        {
            var rootName = XElement.Parse(xml).Name.LocalName;
            msgType = typeof(ProcessingInfoBase).Assembly.GetTypes().FirstOrDefault(t => t.IsSubclassOf(typeof(ProcessingInfoBase))
                && !t.IsGenericType && string.Equals(t.Name, rootName, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
            return msgType == null ? null : (ProcessingInfoBase)XMLDecoder.ReadXml(xml, Activator.CreateInstance(msgType));
        }
    }
}
