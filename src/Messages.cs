using System.Collections.Generic;
using CVXmlManagedMsgTaskMgr;
using CvEntitiesMsg;
using XmlManagedMsg;

// the messages that the web server exchanges with the CommServ
namespace CvEntitiesMsg
{
    public enum EntityType
    {
        eWorkflow
    }

    public class WorkflowEntity
    {
        public uint workflowId;
        public string workflowName;
        /// <summary>
        /// Left unset, this is eWorkflow, the only and first member.
        /// </summary>
        public EntityType _type_;
    }

    public class SmartFolderEntity
    {
        public int smartFolderId;
    }

    public class ClientEntity
    {
        public int clientId;
        public string clientName;
    }
}

namespace AppMsg
{
    /// <summary>
    /// The four GenericResp classes are distinct types in separate namespaces. A check for
    /// EVGuiMsg.GenericResp does not match AppMsg.GenericResp, CVGuiMsg.GenericResp or
    /// WorkflowMsg.GenericResp.
    /// </summary>
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
    }
}

namespace CVGuiMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
    }
}

namespace EVGuiMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
    }

    public class CN2GetRegCommcellsReq : ProcessingInfoBase
    {
    }
}

namespace WorkflowMsg
{
    public class GenericResp : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
    }

    /// <summary>
    /// The tests send this as XML with elements named after these fields, such as
    /// &lt;workflowId&gt; and &lt;name&gt;.
    /// </summary>
    public class WorkflowDefinition : ProcessingInfoBase
    {
        public int workflowId;
        public string name;
        public string uniqueGuid;
        public int version;
        public string description;
        public bool hidden;
    }

    public class GetWorkflowsRequest : ProcessingInfoBase
    {
        /// <summary>
        /// Defaults to false, so hidden workflows are left out unless asked for.
        /// </summary>
        public bool showHidden;
        public SmartFolderEntity folder;
    }

    public class GetWorkflowRequest : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
        public int version;
        public bool exportOnly;
    }

    public class SetWorkflowOwner : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
    }

    public class SetWorkflowComment : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
        public string comment;
    }

    public class SetWorkflowProperties : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
        public string description;
        public bool hidden;
    }

    public class SetConfigurationSettings : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
        public string configSettings;
    }

    public class DeleteWorkflow : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
    }

    public class GetWorkflowHistory : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
    }

    /// <summary>
    /// Left unset, filter is eNone, the first member, and no workflow is picked out.
    /// </summary>
    public enum InteractionFilter
    {
        eNone,
        eWorkflow
    }

    public class GetWebFormInteractionsRequest : ProcessingInfoBase
    {
        public InteractionFilter filter;
        public WorkflowEntity workflow;
    }

    public class GetWebFormInteractionRequest : ProcessingInfoBase
    {
        public int interactionId;
    }

    /// <summary>
    /// Request classes with no fields ask by their type alone.
    /// </summary>
    public class GetInteractionOverviewReq : ProcessingInfoBase
    {
    }

    public class GetExecutableWorkflowsRequest : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
    }

    public class GetExecutableWorkflowsResponse : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
        public List<WorkflowEntity> workflows;
    }

    /// <summary>
    /// Left unset, outputFormat is eXML.
    /// </summary>
    public enum OutputFormat
    {
        eXML,
        eJSON
    }

    public class StartWorkflow : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
        public string options;
        public OutputFormat outputFormat;
    }

    public class DeployWorkflow : ProcessingInfoBase
    {
        public WorkflowEntity workflow;
        public ClientEntity client;
    }

    public class GetActivitiesRequest : ProcessingInfoBase
    {
    }

    public class GetEnginesRequest : ProcessingInfoBase
    {
    }

    public class GetEmailApprovalRequest : ProcessingInfoBase
    {
    }

    public class SetEmailApprovalRequest : ProcessingInfoBase
    {
        public bool enabled;
        public string emailAddress;
    }
}

// the answers of an interactive workflow session
namespace CVXmlManagedMsgWorkflow
{
    public class StartWorkflowResponse : ProcessingInfoBase
    {
    }

    public class WorkflowCompletionResponse : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
        public string outputs;
    }

    public class EndUserSessionResponse : ProcessingInfoBase
    {
        public string outputs;
    }

    public class DebugGenericResp : ProcessingInfoBase
    {
        public int errorCode;
        public string errorMessage;
    }

    public class InformationalMessageResponse : ProcessingInfoBase
    {
    }

    public class PopupInputResponse : ProcessingInfoBase
    {
    }

    public class WizardInputResponse : ProcessingInfoBase
    {
    }

    public class InputPageResponse : ProcessingInfoBase
    {
    }

    /// <summary>
    /// The numeric values follow declaration order. Error is 0 and the default, and a member added
    /// before the end renumbers the ones after it.
    /// </summary>
    public enum ResponseMessageType
    {
        Error,
        WorkflowDeny,
        InformationMessage,
        InputPopUp,
        WizardInput,
        WorkflowClose,
        InputPage
    }

    public class WebInteractiveResponse : ProcessingInfoBase
    {
        public ResponseMessageType messageType;
        public string message;
    }
}

namespace CVXmlManagedMsgTaskMgr
{
    /// <summary>
    /// Left unset, operationType is eBackup.
    /// </summary>
    public enum TaskOperationType
    {
        eBackup,
        eExecuteWorkflow
    }

    /// <summary>
    /// Also used as the (optionId, value) pairs a task carries in TaskInfo.options. Value is
    /// compared as an exact string.
    /// </summary>
    public class OptionFilter
    {
        public int optionId;
        public string value;
    }
}

namespace TMMsgMsg
{
    public class TaskInfo
    {
        public int taskId;
        public string taskName;
        public int workflowId;
        public TaskOperationType operationType;
        /// <summary>
        /// May be null. Such a task passes GetSchedules only when no option filter is given.
        /// </summary>
        public List<OptionFilter> options;
    }

    public class GetTaskListReq : ProcessingInfoBase
    {
        public int workflowId;
    }

    public class GetTaskListResp : ProcessingInfoBase
    {
        /// <summary>
        /// May be null. GetSchedules treats null as an empty list.
        /// </summary>
        public List<TaskInfo> tasks;
    }
}
