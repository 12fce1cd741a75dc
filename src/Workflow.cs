using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using AppMsg;
using GALLANIX.WebServer.Controllers;
using GALLANIX.WebServer.Handlers;
using GALLANIX.WebServer.Services;
using CVGuiMsg;
using CVXmlManagedMsgTaskMgr;
using CVXmlManagedMsgWorkflow;
using CvEntitiesMsg;
using EVGuiMsg;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using TMMsgMsg;
using WorkflowMsg;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Controllers
{
    public class Workflow : CVControllerBase
    {
        protected IWorkflowDbContext WorkflowDbContext { get; }
        private int LoggedInUserId;
        private string LoggedInUsername;
        private int CurrentLocaleId;
        private IXMLMessageHelperService XmlHelper { get; }
        public Workflow(IServiceProvider provider)
            : base(provider)
        {
            // GetService returns null when a service is not registered, and these properties are
            // then used without a check.
            WorkflowDbContext = provider.GetService<IWorkflowDbContext>();
            XmlHelper = provider.GetService<IXMLMessageHelperService>();

            // The user and locale are read from the session once, when the controller is built.
            // Every handler dispatches messages as this user.
            base.WebSessionInfo.GetLoggedInUserInfo(out Guid sessionId_notused, out LoggedInUserId, out LoggedInUsername);

            CurrentLocaleId = base.WebSessionInfo.LocaleId;
        }

        #region WORKFLOW GUI-2.0 REST APIS
        [HttpGet("workflow")]
        public IActionResult GetWorkflows()
        {
            // get parameters
            var showHidden = GetConvertParameter<bool>("showHidden", false);
            var folderId = GetConvertParameter<int>("folderId", 0);

            GetWorkflowsRequest req = new GetWorkflowsRequest();
            req.showHidden = showHidden;
            // A folderId of 0 or less sends no folder, so the request is not limited to a folder.
            if (folderId > 0)
            {
                req.folder = new SmartFolderEntity();
                req.folder.smartFolderId = folderId;
            }

            var resp = ProcessMessage(req, LoggedInUserId, CurrentLocaleId);
            // Only EVGuiMsg.GenericResp is treated as an error here. Other GenericResp types go
            // out with 200 OK.
            if (resp is EVGuiMsg.GenericResp)
            {
                // return error response
                return StatusCode(500, resp);
            }
            // return client response
            return Ok(resp);
        }

        [HttpGet("workflow/{workflow}")]
        public IActionResult GetWorkflow(string workflow)
        {
            // get parameters
            var definitionOnly = GetConvertParameter<bool>("definitionOnly", false);
            int ver = GetConvertParameter<int>("version", 0);

            return RetrieveWorkflow(workflow, definitionOnly, ver, false);
        }

        [HttpGet("workflow/{workflow}/definition")]
        public IActionResult GetWorkflowDefinition(string workflow)
        {
            // get parameters
            int ver = GetConvertParameter<int>("version", 0);
            var exportOperation = GetConvertParameter<bool>("export", false);

            return RetrieveWorkflow(workflow, true, ver, exportOperation);
        }

        [HttpGet("workflow/{workflow}/definition/{version}")]
        public IActionResult GetWorkflowDefinition(string workflow, int version)
        {
            // get parameters
            var exportOperation = GetConvertParameter<bool>("export", false);

            return RetrieveWorkflow(workflow, true, version, exportOperation);
        }

        [HttpPost("workflow/{workflow}/takeownership")]
        public IActionResult TakeWorkflowOwnership(string workflow)
        {
            var wf = getWorkflowEntity(workflow);

            SetWorkflowOwner req = new SetWorkflowOwner() { workflow = wf };
            var resp = ProcessMessage(req, LoggedInUserId, CurrentLocaleId);

            return Ok(resp);
        }

        [HttpPut("workflow/{workflow}/comment")]
        public IActionResult SetWorkflowComment(string workflow, [FromBody] WorkflowMsg.SetWorkflowComment request)
        {
            var wf = getWorkflowEntity(workflow);
            request.workflow = wf;

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(resp);
        }

        [HttpGet("workflow/{workflow}/history")]
        public IActionResult GetWorkflowHistory(string workflow)
        {
            var wf = getWorkflowEntity(workflow);

            GetWorkflowHistory req = new GetWorkflowHistory() { workflow = wf };
            var resp = ProcessMessage(req, LoggedInUserId, CurrentLocaleId);
            return Ok(resp);
        }

        [HttpGet("workflow/{workflow}/actions")]
        public IActionResult GetWorkflowActions(string workflow)
        {
            var wf = getWorkflowEntity(workflow);

            GetWebFormInteractionsRequest req = new GetWebFormInteractionsRequest();
            req.filter = InteractionFilter.eWorkflow;
            req.workflow = wf;

            var resp = ProcessMessage(req, LoggedInUserId, CurrentLocaleId);
            return Ok(resp);
        }

        [HttpPost("workflow/{workflow}/clone")]
        public IActionResult CloneWorkflow(string workflow)
        {
            // get parameters
            var newName = GetConvertParameter<string>("newname", string.Empty);

            // An absent or empty newname skips all processing and ends in the 500 below.
            if (newName.Length > 0)
            {
                // first get the definition for the current workflow
                var wk = getWorkflowEntity(workflow);

                GetWorkflowRequest defRequest = new GetWorkflowRequest();
                defRequest.workflow = wk;
                defRequest.exportOnly = true;            // export option should not record a view

                var defResp = ProcessMessage(defRequest, LoggedInUserId, CurrentLocaleId);

                // if not cloneable, just return
                if (defResp.GetType() != typeof(WorkflowMsg.WorkflowDefinition))
                {
                    return StatusCode(500, defResp);
                }

                // create clone from definition
                var newWk = (WorkflowMsg.WorkflowDefinition)defResp;
                newWk.name = newName;
                // A fresh uniqueGuid and a zero workflowId stop the saved message from carrying
                // the source workflow's identity.
                newWk.uniqueGuid = System.Guid.NewGuid().ToString();
                newWk.workflowId = 0;

                var resp = ProcessMessage(newWk, LoggedInUserId, CurrentLocaleId);
                if (resp is EVGuiMsg.GenericResp)
                {
                    // return error response
                    return StatusCode(500, resp);
                }
                // return client response
                return Ok(resp);
            }

            return StatusCode(500, "invalid new name");
        }

        [HttpPut("workflow")]
        public IActionResult SaveWorkflow([FromBody] WorkflowMsg.WorkflowDefinition request)
        {
            // process the message usually without any special handling
            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            if (resp is EVGuiMsg.GenericResp)
            {
                // return error response
                return StatusCode(500, resp);
            }
            return Ok(resp);
        }

        [HttpPut("workflow/{workflow}/properties")]
        public IActionResult SaveWorkflowProperties(string workflow, [FromBody] WorkflowMsg.SetWorkflowProperties request)
        {
            var wf = getWorkflowEntity(workflow);
            request.workflow = wf;

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(resp);
        }

        [HttpPut("workflow/{workflow}/configuration")]
        public IActionResult SaveWorkflowConfiguration(string workflow, [FromBody] string configXml)
        {
            var wf = getWorkflowEntity(workflow);

            SetConfigurationSettings req = new SetConfigurationSettings();
            req.workflow = wf;
            req.configSettings = configXml;

            return Ok(ProcessMessage(req, LoggedInUserId, CurrentLocaleId));
        }

        [HttpDelete("workflow/{workflow}")]
        public IActionResult DeleteWorkflow(string workflow)
        {
            var wf = getWorkflowEntity(workflow);

            var request = new WorkflowMsg.DeleteWorkflow();
            request.workflow = wf;

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            // all done
            return Ok(resp);
        }
        #endregion

        #region OLD WORKFLOW-GUI REST APIS
        // ***************************************************************************

        [HttpPost("GetWorkflows")]
        public IActionResult GetWorkflowsOld([FromBody] WorkflowMsg.GetExecutableWorkflowsRequest request)
        {
            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            // Old clients always receive a GetExecutableWorkflowsResponse with 200 OK, even when
            // an error occurs. The error code and message are copied into it.
            if (resp is EVGuiMsg.GenericResp respCast)
            {
                // return client response
                return Ok(new WorkflowMsg.GetExecutableWorkflowsResponse()
                {
                    errorCode = respCast.errorCode,
                    errorMessage = respCast.errorMessage
                });
            }
            else
            {
                // return client response
                return Ok(resp);
            }
        }

        [HttpGet("workflows")]
        public IActionResult GetWorkflowsNew()
        {
            WorkflowMsg.GetExecutableWorkflowsRequest request = new WorkflowMsg.GetExecutableWorkflowsRequest();

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            // all done
            return Ok(resp);
        }

        [HttpGet("workflows/{workflow}")]
        public IActionResult GetWorkflowNew(string workflow)
        {
            var wf = getWorkflowEntity(workflow);
            WorkflowMsg.GetExecutableWorkflowsRequest request = new WorkflowMsg.GetExecutableWorkflowsRequest();
            request.workflow = wf;

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(resp);
        }

        [HttpPost("workflow/{workflow}/Action/Execute")]
        public IActionResult ExecuteWorkflow(string workflow, [FromBody] string workflowXml, [FromQuery] bool outputOnly = false)
        {
            var wf = getWorkflowEntity(workflow);

            if (isJSONContent())
            {
                // convert JSON to XML
                workflowXml = JsonConvert.DeserializeXNode(workflowXml).ToString();
            }

            // remove any child tags within inputs
            var wfXml = XDocument.Load(new StringReader(workflowXml));
            // When both options and inputs exist, the inputs element is serialized and stored back
            // as the escaped text of options. StartWorkflow.options is then decoded as one XML
            // string, the same shape the wapi routes build. RemoveAll also drops options'
            // attributes and any children other than inputs. Without both elements the body is
            // passed on unchanged.
            var options = wfXml.Root.Element("options");
            if (options != null)
            {
                var inputs = options.Element("inputs");
                if (inputs != null)
                {
                    string inputValue = inputs.ToString();
                    options.RemoveAll();
                    options.Value = inputValue;
                    workflowXml = wfXml.ToString();
                }
            }

            var request = XMLDecoder.ReadXml(workflowXml, new WorkflowMsg.StartWorkflow()) as WorkflowMsg.StartWorkflow;
            request.workflow = wf;

            return executeStartWorkflow(request, outputOnly);
        }

        [HttpPost("workflow/{workflow}/Action/Deploy")]
        public IActionResult DeployWorkflow(string workflow)
        {
            var wf = getWorkflowEntity(workflow);

            var clientId = GetConvertParameter<int>("clientId", 0);
            var clientName = GetConvertParameter<string>("clientName", string.Empty);

            var request = new WorkflowMsg.DeployWorkflow();
            request.workflow = wf;

            // Set client parameter
            if (clientId > 0 || clientName.Length > 0)
            {
                request.client = new ClientEntity();
                request.client.clientId = clientId;
                request.client.clientName = clientName;
            }
            else
            {
                // By default an admin user gets deployment prompt.
                // For non-admin users client is defaulted to their login commcell.
                var clientRes = WorkflowDbContext.getClientForWorkflow(wf, LoggedInUserId, true);
                request.client = clientRes.client;
            }

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(resp);
        }

        [HttpGet("WorkflowInteractions")]
        public IActionResult GetWorkflowInteractionsOld()
        {
            // The old GET routes only forward to the new ones, so both URLs return identical
            // responses.
            return GetWorkflowInteractions();
        }

        [HttpGet("workflow/interaction")]
        public IActionResult GetWorkflowInteractions()
        {
            GetWebFormInteractionsRequest req = new GetWebFormInteractionsRequest();
            req.filter = InteractionFilter.eNone;

            var resp = ProcessMessage(req, LoggedInUserId, CurrentLocaleId);
            if (resp is EVGuiMsg.GenericResp)
            {
                // return error response
                return StatusCode(500, resp);
            }
            // return client response
            return Ok(resp);
        }

        [HttpGet("WorkflowInteraction/{interactionId}")]
        public IActionResult GetWorkflowInteractionOld(int interactionId)
        {
            return GetWorkflowInteraction(interactionId);
        }

        [HttpGet("workflow/interaction/{interactionId}")]
        public IActionResult GetWorkflowInteraction(int interactionId)
        {
            GetWebFormInteractionRequest req = new GetWebFormInteractionRequest();
            req.interactionId = interactionId;

            var resp = ProcessMessage(req, LoggedInUserId, CurrentLocaleId);
            if (resp is EVGuiMsg.GenericResp)
            {
                // return error response
                return StatusCode(500, resp);
            }
            // return client response
            return Ok(resp);
        }

        [HttpGet("InteractionOverview")]
        public IActionResult GetInteractionOverviewOld()
        {
            return GetInteractionOverview();
        }

        [HttpGet("workflow/overview")]
        public IActionResult GetInteractionOverview()
        {
            GetInteractionOverviewReq request = new GetInteractionOverviewReq();

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            if (resp is EVGuiMsg.GenericResp)
            {
                // return error response
                return StatusCode(500, resp);
            }
            // return client response
            return Ok(resp);
        }

        [HttpPost("ExecuteWorkflow")]
        public IActionResult ExecuteWorkflowOld([FromBody] string workflowXml)
        {
            // The three older POST routes and POST workflow share one handler, so a change to
            // WorkflowRequest affects all of them.
            return WorkflowRequest(workflowXml);
        }

        [HttpPost("WorkflowInteraction")]
        public IActionResult SetWorkflowInteraction([FromBody] string workflowXml)
        {
            return WorkflowRequest(workflowXml);
        }

        [HttpPost("WorkflowRequest")]
        public IActionResult WorkflowRequestOld([FromBody] string workflowXml)
        {
            return WorkflowRequest(workflowXml);
        }

        [HttpPost("workflow")]
        public IActionResult WorkflowRequest([FromBody] string workflowXml)
        {
            // convert raw xml to workflow message
            string errMesg = "";
            ResponseMessageType responseMessageType = ResponseMessageType.Error;
            bool returnMsg = false;

            // convert xml into a message
            var requestMesg = XmlHelper.ConvertToObject(workflowXml, out Type msgType, true);
            (int requestStatus, ProcessingInfoBase responseMsg) result = CommServRef.HandleMessageAppManager(requestMesg, true, LoggedInUserId, CurrentLocaleId);
            // A failed dispatch throws HandlerException instead of returning a response. Only a
            // successful dispatch reaches the type mapping below.
            if (result.requestStatus != (int)ErrorCode.ErrorNone)
            {
                throw new HandlerException(HandlerError.eRequestFailed, result.requestStatus, $"failed to process message", null);
            }

            var responseMsg = result.responseMsg;
            int errCode = 0;
            // Response types are matched exactly with GetType, so a subclass of any listed type
            // skips these branches and reaches the unwrapped return at the end.
            if (responseMsg.GetType() == typeof(StartWorkflowResponse))
            {
                // sadly, expected response - for now return workflow deny
                responseMessageType = ResponseMessageType.WorkflowDeny;
            }
            else if (responseMsg.GetType() == typeof(AppMsg.GenericResp))
            {
                // All the GenericResp variants leave responseMessageType at Error. Only their code
                // and message are kept, to be re-encoded below.
                var response = (AppMsg.GenericResp)responseMsg;
                errCode = response.errorCode;
                errMesg = response.errorMessage;
            }
            else if (responseMsg.GetType() == typeof(EVGuiMsg.GenericResp))
            {
                var response = (EVGuiMsg.GenericResp)responseMsg;
                errCode = response.errorCode;
                errMesg = response.errorMessage;
            }
            else if (responseMsg.GetType() == typeof(CVGuiMsg.GenericResp))
            {
                var response = (CVGuiMsg.GenericResp)responseMsg;
                errCode = response.errorCode;
                errMesg = response.errorMessage;
            }
            else if (responseMsg.GetType() == typeof(WorkflowMsg.GenericResp))
            {
                var response = (WorkflowMsg.GenericResp)responseMsg;
                errCode = response.errorCode;
                errMesg = response.errorMessage;
            }
            else if (responseMsg.GetType() == typeof(WorkflowCompletionResponse))
            {
                errCode = ((WorkflowCompletionResponse)responseMsg).errorCode;
                errMesg = ((WorkflowCompletionResponse)responseMsg).errorMessage;
            }
            else if (responseMsg.GetType() == typeof(DebugGenericResp))
            {
                errCode = ((DebugGenericResp)responseMsg).errorCode;
                errMesg = ((DebugGenericResp)responseMsg).errorMessage;
            }
            else if (responseMsg.GetType() == typeof(InformationalMessageResponse))
            {
                responseMessageType = ResponseMessageType.InformationMessage;
            }
            else if (responseMsg.GetType() == typeof(PopupInputResponse))
            {
                responseMessageType = ResponseMessageType.InputPopUp;
            }
            else if (responseMsg.GetType() == typeof(WizardInputResponse))
            {
                responseMessageType = ResponseMessageType.WizardInput;
            }
            else if (responseMsg.GetType() == typeof(EndUserSessionResponse))
            {
                responseMessageType = ResponseMessageType.WorkflowClose;
            }
            else if (responseMsg.GetType() == typeof(InputPageResponse))
            {
                responseMessageType = ResponseMessageType.InputPage;
            }
            else
            {
                // Only types that are not listed are returned raw. Every listed type is wrapped in
                // WebInteractiveResponse with its message XML-encoded.
                returnMsg = true; // return back the message as is. Do not wrap it in outer wrapper message.
            }

            if (returnMsg)
            {
                return Ok(responseMsg);
            }

            var respMsg = new WebInteractiveResponse();
            respMsg.messageType = responseMessageType;
            // Every error variant is re-encoded as AppMsg.GenericResp, so the client sees one
            // error shape whichever namespace produced it. The error is still sent with 200 OK.
            if (responseMessageType == ResponseMessageType.Error)
            {
                var error = new AppMsg.GenericResp();
                error.errorCode = errCode;
                error.errorMessage = errMesg;
                respMsg.message = XMLHelper.Encode(error);
            }
            else
            {
                respMsg.message = XMLHelper.Encode(responseMsg);
            }

            // all done
            return Ok(respMsg);
        }

        [HttpPost("workflow/File")]
        public async System.Threading.Tasks.Task<IActionResult> WorkflowFileUploadRequest()
        {
            // upload the workflow file
            var uploadHandler = new WorkflowFileUpload(LoggedInUserId, CurrentLocaleId);
            var inData = await GetRequestPayloadData();
            return Ok(uploadHandler.UploadFile(inData));
        }

        [HttpGet("workflow/{workflowId}/Schedules")]
        public IActionResult GetWorkflowScheduleForDRGroups(string workflowId, [FromQuery] string drGroupId = "")
        {
            var optionFilterList = new List<OptionFilter>();
            var clientSideFilterList = new List<TaskOperationType>();
            int wfId = 0;
            // Unlike the other routes, this one accepts only a numeric id, and a workflow name
            // gets 400.
            if (!int.TryParse(workflowId, out wfId))
            {
                return BadRequest("invalid workflow id");
            }
            clientSideFilterList.Add(TaskOperationType.eExecuteWorkflow);
            // With no drGroupId, only the execute-workflow operation filter applies. Otherwise
            // schedules must also have this option set to drGroupId.
            if (drGroupId != null && drGroupId != String.Empty)
            {
                int optionOfExecuteWorkflow = 1249424926;
                var currentFilter = new OptionFilter();
                currentFilter.optionId = optionOfExecuteWorkflow;
                currentFilter.value = drGroupId;
                optionFilterList.Add(currentFilter);
            }
            TMMsgMsg.GetTaskListResp reScheduleTaskListResp = new CVWebHandlerSchdeuler().GetSchedules(0, 0, 0, 0, 0, 0, 0, wfId, 0,
                clientSideFilterList, optionFilterList, false, false, false, 0, false);
            return Ok(reScheduleTaskListResp);
        }

        #endregion

        #region Workflow WebAPI REST APIS
        [HttpPost("wapi/{workflowName}")]
        public IActionResult PostWAPIRequest(string workflowName, [FromBody] string reqInput)
        {
            var req = new WorkflowMsg.StartWorkflow();
            req.workflow = new CvEntitiesMsg.WorkflowEntity();
            req.workflow.workflowName = workflowName;
            req.options = GetWorkflowReqMessage(reqInput);
            // The wapi routes always run with outputOnly set, and the Accept header picks the
            // output format of the workflow itself.
            req.outputFormat = isJSONResponse() ? WorkflowMsg.OutputFormat.eJSON : WorkflowMsg.OutputFormat.eXML;
            return executeStartWorkflow(req, true);
        }

        [HttpGet("wapi/{workflowName}")]
        public IActionResult GetWAPIRequest(string workflowName)
        {
            var qp = base.WebSessionInfo.Parameters;
            var inputDoc = new XElement("inputs");
            foreach (string key in qp.Keys)
            {
                // Query keys become element names, so EncodeLocalName escapes characters that are
                // not legal in XML names. For example, "my key" becomes my_x0020_key. Without it
                // the XElement constructor throws on such keys.
                inputDoc.Add(new XElement(System.Xml.XmlConvert.EncodeLocalName(key), qp[key]));
            }

            var req = new WorkflowMsg.StartWorkflow();
            req.workflow = new CvEntitiesMsg.WorkflowEntity();
            req.workflow.workflowName = workflowName;
            req.options = inputDoc.ToString();
            req.outputFormat = isJSONResponse() ? WorkflowMsg.OutputFormat.eJSON : WorkflowMsg.OutputFormat.eXML;
            return executeStartWorkflow(req, true);
        }
        #endregion

        #region Workflow editor APIs
        [HttpGet("workflow_editor/commcells")]
        public IActionResult GetWorkflowCommCells()
        {
            var request = new EVGuiMsg.CN2GetRegCommcellsReq();
            var response = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(response);
        }

        [HttpGet("workflow_editor/activities")]
        public IActionResult GetWorkflowsActivities()
        {
            var request = new WorkflowMsg.GetActivitiesRequest();
            var response = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(response);
        }

        [HttpGet("workflow_editor/engines")]
        public IActionResult GetWorkflowEngines()
        {
            var request = new GetEnginesRequest();
            var response = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(response);
        }

        [HttpGet("workflow_editor/approval")]
        public IActionResult GetEmailApprovalProperties()
        {
            var request = new WorkflowMsg.GetEmailApprovalRequest();
            var response = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(response);
        }

        [HttpPut("workflow_editor/approval")]
        public IActionResult SaveEmailApprovalProperties([FromBody] SetEmailApprovalRequest request)
        {
            var response = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            return Ok(response);
        }
        #endregion

        #region private helpers
        /// <summary>
        /// This method is shared by the plain GET and both definition routes. definitionOnly is
        /// sent as exportOnly, so definition reads follow the same rule as the clone lookup.
        /// </summary>
        public IActionResult RetrieveWorkflow(string workflow, bool definitionOnly, int ver, bool exportOperation)
        {
            var wf = getWorkflowEntity(workflow);

            GetWorkflowRequest request = new GetWorkflowRequest();
            request.workflow = wf;
            request.version = ver;
            request.exportOnly = definitionOnly;

            var resp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);
            if (resp is EVGuiMsg.GenericResp)
            {
                // return error response
                return StatusCode(500, resp);
            }

            // if this is a workflow definition and not the instruction set, then check if download operation
            if (resp is WorkflowMsg.WorkflowDefinition)
            {
                // Only an export zeroes workflowId on the returned definition, so the downloaded
                // definition carries no id of this server's copy. Instruction-set responses are
                // never altered.
                if (exportOperation)
                {
                    ((WorkflowMsg.WorkflowDefinition)resp).workflowId = 0;
                }
            }
            // return client response
            return Ok(resp);
        }

        /// <summary>
        /// Unlike the string overload, this overload also sets the entity type to eWorkflow and
        /// fills in both id and name.
        /// </summary>
        private CvEntitiesMsg.WorkflowEntity getWorkflowEntity(int workflowId, string workflowName)
        {
            var wf = new CvEntitiesMsg.WorkflowEntity();
            wf.workflowId = Convert.ToUInt32(workflowId);
            wf.workflowName = workflowName;
            wf._type_ = CvEntitiesMsg.EntityType.eWorkflow;
            return wf;
        }

        /// <summary>
        /// Any string that parses as an int is treated as an id and never as a name. A workflow
        /// whose name is all digits can therefore only be addressed here by its id.
        /// </summary>
        private CvEntitiesMsg.WorkflowEntity getWorkflowEntity(string workflowNameOrId)
        {
            int id;
            CvEntitiesMsg.WorkflowEntity wf;
            if (int.TryParse(workflowNameOrId, out id))
            {
                // Convert.ToUInt32 throws OverflowException for a negative int, so "-5" does not
                // fall back to a name lookup.
                wf = new CvEntitiesMsg.WorkflowEntity() { workflowId = Convert.ToUInt32(id) };
            }
            else
            {
                wf = new CvEntitiesMsg.WorkflowEntity() { workflowName = workflowNameOrId };
            }
            return wf;
        }

        /// <summary>
        /// Processes incoming request message to convert to proper format.
        /// 
        /// In particular a json incoming request is converted to xml.
        /// </summary>
        /// <param name="reqXML"></param>
        /// <returns></returns>
        private string GetWorkflowReqMessage(string reqXML)
        {
            if (string.IsNullOrEmpty(reqXML) == false)
            {
                if (isJSONContent())
                {
                    // DeserializeXNode needs a single root property. Wrapping the body as
                    // {"inputs": ...} makes the root element <inputs>, the same root
                    // GetWAPIRequest builds from query keys. For example, {"a":1} becomes
                    // <inputs><a>1</a></inputs>. A null or empty body is returned unchanged.
                    reqXML = $"{{\"inputs\":{reqXML}}}";
                    // convert JSON to XML
                    reqXML = JsonConvert.DeserializeXNode(reqXML).ToString();
                }
            }
            return reqXML;
        }

        /// <summary>
        /// Helper returns if API should be return a JSON response.
        /// </summary>
        /// <returns></returns>
        private bool isJSONResponse()
        {
            // Contains, rather than equality, lets values such as "application/json;
            // charset=utf-8" or a list of several types match. A missing header defaults to XML.
            var acceptType = base.GetConvertHeaderValue<string>("Accept", "application/xml");
            return acceptType == null ? false : acceptType.Contains("application/json");
        }

        private bool isJSONContent()
        {
            // The same matching rules apply to Content-Type, which decides whether request bodies
            // are converted from JSON to XML before use.
            var contentType = base.GetConvertHeaderValue<string>("Content-Type", "application/xml");
            return contentType == null ? false : contentType.Contains("application/json");
        }

        private IActionResult executeStartWorkflow(WorkflowMsg.StartWorkflow request, bool outputOnly)
        {
            // handle workflow
            Logger.Write(Services.Severity.eVerbose, $"processing start message for workflow ["
                + request.workflow.workflowName + "] with inputs ["
                + request.options + "]");

            var statusResp = ProcessMessage(request, LoggedInUserId, CurrentLocaleId);

            // first return the output data if applicable
            if (outputOnly == true)
            {
                // In outputOnly mode only non-empty outputs are returned bare. Null or empty
                // outputs fall through to the full status message.
                if (statusResp.GetType() == typeof(WorkflowCompletionResponse) &&
                    ((WorkflowCompletionResponse)statusResp).outputs != null &&
                    ((WorkflowCompletionResponse)statusResp).outputs.Length > 0)
                {
                    return Ok(((WorkflowCompletionResponse)statusResp).outputs);
                }
                else if (statusResp.GetType() == typeof(EndUserSessionResponse) &&
                    ((EndUserSessionResponse)statusResp).outputs != null &&
                    ((EndUserSessionResponse)statusResp).outputs.Length > 0)
                {
                    return Ok(((EndUserSessionResponse)statusResp).outputs);
                }
            }
            // copy the interactive error status as internal one is not serializable
            if (statusResp.GetType() == typeof(EVGuiMsg.GenericResp))
            {
                statusResp = new AppMsg.GenericResp()
                {
                    errorCode = ((EVGuiMsg.GenericResp)statusResp).errorCode,
                    errorMessage = ((EVGuiMsg.GenericResp)statusResp).errorMessage
                };
            }
            // return status message
            return Ok(statusResp);
        }

        /// <summary>
        /// The whole request body is buffered in memory before the upload handler sees it, so
        /// memory use grows with the file size.
        /// </summary>
        private async System.Threading.Tasks.Task<byte[]> GetRequestPayloadData()
        {
            using (var ms = new MemoryStream())
            {
                await Request.Body.CopyToAsync(ms);
                return ms.ToArray();
            }
        }
        #endregion
    }
}
