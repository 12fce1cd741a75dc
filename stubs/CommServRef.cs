// A plain in-process stand-in for the CommServ, the server that runs workflows and commands the other machines,
// with its database (WorkflowDbContext) and its sign-in lookup by token. It is not a rebuild: it keeps its state in
// memory, first read from the state file (stubs/commserv.xml), runs no activities and answers each message from that
// state. Each request and answer crosses it as XML, as over a real link.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;
using CVXmlManagedMsgWorkflow;
using CvEntitiesMsg;
using EVGuiMsg;
using Newtonsoft.Json;
using TMMsgMsg;
using WorkflowMsg;
using XmlManagedMsg;

namespace GALLANIX.WebServer
{
    public class CommServUser
    {
        public string token;
        public int id;
        public string name;
        public bool admin;
        public int loginClientId;
        public int localeId;
    }

    // an entry of the stand-in's lists: a commcell, activity, engine, interaction or history entry
    public class Item : ProcessingInfoBase
    {
        public int id;
        public string name;
        public int workflowId;
        public string user;
        public string detail;
    }

    // the answer that lists entries, or only counts them
    public class ListResp<T> : ProcessingInfoBase
    {
        public int count;
        public List<T> items;
    }

    public class CommServState
    {
        public List<CommServUser> users;
        public List<ClientEntity> clients;
        public List<Item> commcells, activities, engines, interactions;
        public List<Item> history = new List<Item>();
        public List<WorkflowDefinition> workflows;
        public List<TaskInfo> tasks;
        public SetEmailApprovalRequest approval;
    }

    public static class CommServRef
    {
        internal static CommServState State;

        public static void Load(string path)
        {
            using (var file = File.OpenRead(path))
            {
                State = (CommServState)new XmlSerializer(typeof(CommServState)).Deserialize(file);
            }
        }

        public static CommServUser GetUserByToken(string token)
        {
            return State.users.FirstOrDefault(u => token != null && u.token == token);
        }

        // a message the stand-in does not know fails with a nonzero status; what it can't do is an error answer
        public static (int requestStatus, ProcessingInfoBase responseMsg) HandleMessageAppManager(ProcessingInfoBase request, bool waitForResponse, int userId, int localeId)
        {
            if (request == null)
            {
                return (1, null);
            }
            ProcessingInfoBase response;
            lock (State)
            {
                try
                {
                    response = Answer((ProcessingInfoBase)XMLDecoder.ReadXml(XMLHelper.Encode(request), request), State.users.FirstOrDefault(u => u.id == userId));
                }
                catch (Exception e) when (e is InvalidOperationException || e is XmlException)
                {
                    response = new EVGuiMsg.GenericResp() { errorCode = 1, errorMessage = e.Message };
                }
            }
            return response == null ? (1, null) : (0, (ProcessingInfoBase)XMLDecoder.ReadXml(XMLHelper.Encode(response), response));
        }

        private static ProcessingInfoBase Answer(ProcessingInfoBase request, CommServUser user)
        {
            switch (request)
            {
                case WorkflowDefinition req:
                    return Save(req);
                case GetWorkflowRequest req:
                    var versions = Versions(req.workflow);
                    return req.version == 0 ? versions.Last() : versions.FirstOrDefault(w => w.version == req.version)
                        ?? throw new InvalidOperationException($"workflow [{versions[0].name}] has no version {req.version}");
                case GetWorkflowsRequest req:
                    if (req.folder != null)
                    {
                        throw new InvalidOperationException($"smart folder [{req.folder.smartFolderId}] not found: no smart folders are kept");
                    }
                    return ListOf(Newest().Where(w => req.showHidden || !w.hidden));
                case GetExecutableWorkflowsRequest req:
                    var executable = req.workflow == null ? Newest() : new[] { Versions(req.workflow).Last() };
                    return new GetExecutableWorkflowsResponse() { workflows = executable.Select(w => new WorkflowEntity() { workflowId = (uint)w.workflowId, workflowName = w.name }).ToList() };
                case SetWorkflowOwner req:
                    return Record(req.workflow, user, req, user?.name);
                case SetWorkflowComment req:
                    return Record(req.workflow, user, req, req.comment);
                case SetWorkflowProperties req:
                    foreach (var w in Versions(req.workflow))
                    {
                        w.description = req.description;
                        w.hidden = req.hidden;
                    }
                    return Record(req.workflow, user, req, req.description);
                case SetConfigurationSettings req:
                    return Record(req.workflow, user, req, req.configSettings);
                case DeployWorkflow req:
                    Versions(req.workflow);
                    if (req.client == null)
                    {
                        throw new InvalidOperationException("no client given: choose the client to deploy the workflow to");
                    }
                    var client = State.clients.FirstOrDefault(c => c.clientId == req.client.clientId || c.clientName == req.client.clientName)
                        ?? throw new InvalidOperationException($"client [{(req.client.clientId > 0 ? req.client.clientId.ToString() : req.client.clientName)}] not found");
                    return Record(req.workflow, user, req, client.clientName);
                case StartWorkflow req:
                    var outputs = Outputs(req);
                    Record(req.workflow, user, req, req.options);
                    return new WorkflowCompletionResponse() { outputs = outputs };
                case DeleteWorkflow req:
                    var deleted = Versions(req.workflow)[0].workflowId;
                    State.workflows.RemoveAll(w => w.workflowId == deleted);
                    return new AppMsg.GenericResp();
                case GetWorkflowHistory req:
                    var workflowId = Versions(req.workflow)[0].workflowId;
                    return ListOf(State.history.Where(h => h.workflowId == workflowId));
                case GetWebFormInteractionsRequest req:
                    var ofWorkflow = req.filter == InteractionFilter.eWorkflow ? Versions(req.workflow)[0].workflowId : 0;
                    return ListOf(State.interactions.Where(i => ofWorkflow == 0 || i.workflowId == ofWorkflow));
                case GetWebFormInteractionRequest req:
                    return State.interactions.FirstOrDefault(i => i.id == req.interactionId)
                        ?? throw new InvalidOperationException($"interaction [{req.interactionId}] not found");
                case GetInteractionOverviewReq _:
                    return new ListResp<Item>() { count = State.interactions.Count };
                case CN2GetRegCommcellsReq _:
                    return ListOf(State.commcells);
                case GetActivitiesRequest _:
                    return ListOf(State.activities);
                case GetEnginesRequest _:
                    return ListOf(State.engines);
                case GetEmailApprovalRequest _:
                    return State.approval;
                case SetEmailApprovalRequest req:
                    State.approval = req;
                    return new AppMsg.GenericResp();
                case GetTaskListReq req:
                    if (req.workflowId != 0)
                    {
                        Versions(new WorkflowEntity() { workflowId = (uint)req.workflowId });
                    }
                    return new GetTaskListResp() { tasks = State.tasks.Where(t => req.workflowId == 0 || t.workflowId == req.workflowId).ToList() };
                default:
                    return null;
            }
        }

        // workflow id 0 makes a new workflow at version 1, else a new version of that workflow
        private static WorkflowDefinition Save(WorkflowDefinition definition)
        {
            if (definition.workflowId == 0)
            {
                if (State.workflows.Any(w => w.name == definition.name))
                {
                    throw new InvalidOperationException($"workflow name [{definition.name}] is taken");
                }
                definition.workflowId = State.workflows.Select(w => w.workflowId).DefaultIfEmpty().Max() + 1;
                definition.version = 1;
            }
            else
            {
                definition.version = Versions(new WorkflowEntity() { workflowId = (uint)definition.workflowId }).Last().version + 1;
            }
            State.workflows.Add(definition);
            return definition;
        }

        // the stored versions of the workflow named by id or name, oldest first
        private static List<WorkflowDefinition> Versions(WorkflowEntity workflow)
        {
            var versions = State.workflows.Where(w => workflow != null
                && (workflow.workflowId > 0 ? w.workflowId == workflow.workflowId : w.name == workflow.workflowName)).OrderBy(w => w.version).ToList();
            if (versions.Count == 0)
            {
                throw new InvalidOperationException($"workflow [{(workflow?.workflowId > 0 ? workflow.workflowId.ToString() : workflow?.workflowName)}] not found");
            }
            return versions;
        }

        private static IEnumerable<WorkflowDefinition> Newest()
        {
            return State.workflows.GroupBy(w => w.workflowId).Select(g => g.OrderBy(w => w.version).Last());
        }

        private static ProcessingInfoBase Record(WorkflowEntity workflow, CommServUser user, ProcessingInfoBase request, string detail)
        {
            State.history.Add(new Item() { workflowId = Versions(workflow)[0].workflowId, user = user?.name ?? string.Empty, name = request.GetType().Name, detail = detail });
            return new AppMsg.GenericResp();
        }

        // no activities run: the outputs are the inputs, under <outputs>
        private static string Outputs(StartWorkflow request)
        {
            if (string.IsNullOrEmpty(request.options))
            {
                return null;
            }
            var outputs = XElement.Parse(request.options);
            outputs.Name = "outputs";
            return request.outputFormat == OutputFormat.eJSON ? JsonConvert.SerializeXNode(outputs) : outputs.ToString();
        }

        private static ListResp<T> ListOf<T>(IEnumerable<T> items)
        {
            var list = items.ToList();
            return new ListResp<T>() { count = list.Count, items = list };
        }
    }
}

namespace GALLANIX.WebServer.Services
{
    // stand-in for the CommServ database: an admin asked to be prompted gets no client, else the user's login client
    public class WorkflowDbContext : IWorkflowDbContext
    {
        public WorkflowClientResult getClientForWorkflow(WorkflowEntity workflow, int userId, bool promptAdmin)
        {
            var user = CommServRef.State.users.FirstOrDefault(u => u.id == userId);
            return new WorkflowClientResult()
            {
                client = user == null || (user.admin && promptAdmin) ? null : CommServRef.State.clients.FirstOrDefault(c => c.clientId == user.loginClientId)
            };
        }
    }
}
