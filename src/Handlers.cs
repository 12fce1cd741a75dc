using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CVXmlManagedMsgTaskMgr;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Handlers
{
    public enum HandlerError
    {
        eRequestFailed
    }

    /// <summary>
    /// ErrorCode carries the CommServ request status, so callers can tell failures apart without
    /// parsing the message.
    /// </summary>
    public class HandlerException : Exception
    {
        public HandlerError Error { get; }
        public int ErrorCode { get; }

        public HandlerException(HandlerError error, int errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            Error = error;
            ErrorCode = errorCode;
        }
    }

    // sends a request to the CommServ for a handler; a failed request raises HandlerException
    internal static class HandlerRequest
    {
        public static ProcessingInfoBase Send(ProcessingInfoBase request, int userId, int localeId)
        {
            (int requestStatus, ProcessingInfoBase responseMsg) result = CommServRef.HandleMessageAppManager(request, true, userId, localeId);
            // Unlike CVControllerBase.ProcessMessage, a nonzero status throws here, and no error
            // answer is returned.
            if (result.requestStatus != (int)ErrorCode.ErrorNone)
            {
                throw new HandlerException(HandlerError.eRequestFailed, result.requestStatus, $"failed to process {request.GetType().Name}", null);
            }
            return result.responseMsg;
        }
    }

    public class WorkflowFileUpload
    {
        private int UserId;
        private int LocaleId;

        public WorkflowFileUpload(int userId, int localeId)
        {
            UserId = userId;
            LocaleId = localeId;
        }

        // the file is a workflow definition's XML: save it as the user
        public ProcessingInfoBase UploadFile(byte[] data)
        {
            // The bytes are read as UTF-8. A leading byte order mark stays in the string as a
            // U+FEFF character.
            var definition = XMLDecoder.ReadXml(Encoding.UTF8.GetString(data), new WorkflowMsg.WorkflowDefinition());
            return HandlerRequest.Send((ProcessingInfoBase)definition, UserId, LocaleId);
        }
    }

    public class CVWebHandlerSchdeuler
    {
        // the tasks of the workflow (all for 0) whose operation type is listed and that carry every option filter's value
        public TMMsgMsg.GetTaskListResp GetSchedules(int clientId, int appTypeId, int instanceId, int backupsetId, int subclientId,
            int clientGroupId, int schedulePolicyId, int workflowId, int userId, List<TaskOperationType> operationTypes,
            List<OptionFilter> optionFilters, bool includeDisabled, bool includeSystem, bool includeRunning, int localeId, bool summaryOnly)
        {
            var resp = HandlerRequest.Send(new TMMsgMsg.GetTaskListReq() { workflowId = workflowId }, userId, localeId);
            // A GenericResp can come back with a success status, so it is checked apart from the
            // status and raised the same way.
            if (resp is EVGuiMsg.GenericResp error)
            {
                throw new HandlerException(HandlerError.eRequestFailed, error.errorCode, error.errorMessage, null);
            }
            var taskList = (TMMsgMsg.GetTaskListResp)resp;
            // A null task list counts as empty. operationTypes and optionFilters must not be null.
            // An empty operationTypes keeps no task, and an empty optionFilters keeps every task
            // of the listed types, since All is true on an empty list. With filters, a task with
            // null options is dropped. Values compare exactly and case-sensitively: filter (1,
            // "7") keeps a task with option (1, "7") and drops one with (1, "8").
            taskList.tasks = (taskList.tasks ?? new List<TMMsgMsg.TaskInfo>()).Where(t => operationTypes.Contains(t.operationType)
                && optionFilters.All(f => t.options != null && t.options.Any(o => o.optionId == f.optionId && o.value == f.value))).ToList();
            return taskList;
        }
    }
}
