using Xunit;

public class WorkflowRunTests : WebServerTest
{
    private const string StartXml = "<StartWorkflow><options><inputs><a>1</a></inputs></options></StartWorkflow>";

    [Fact]
    public async Task ExecuteRunsWithXmlOrJsonInputs()
    {
        var log = new StringWriter();
        // Redirects console output for the whole process so the server's log line can be checked
        // below.
        Console.SetOut(log);
        var xml = await Send("POST", "workflow/1/Action/Execute?outputOnly=true", StartXml, "application/xml");
        var json = await Send("POST", "workflow/1/Action/Execute?outputOnly=true", "{\"StartWorkflow\":{\"options\":{\"inputs\":{\"a\":1}}}}");
        Assert.Equal((200, "<outputs>\n  <a>1</a>\n</outputs>"), xml);
        // JSON inputs must give exactly the same answer as the XML inputs, status included.
        Assert.Equal(xml, json);
        Assert.Contains("processing start message for workflow", log.ToString());
        var history = (await Get("workflow/1/history"))["items"];
        Assert.Equal("StartWorkflow", (string)history[0]["name"]);
        Assert.Contains("<a>1</a>", (string)history[1]["detail"]);
    }

    [Fact]
    public async Task ExecuteAnswersTheWholeResponseUnlessOnlyOutputsAreAsked()
    {
        Assert.Contains("<a>1</a>", (string)(await Json("POST", "workflow/1/Action/Execute", StartXml, "application/xml"))["outputs"]);
        var noInputs = await Json("POST", "workflow/1/Action/Execute?outputOnly=true", "<StartWorkflow/>", "application/xml");
        // Even with outputOnly, a start without inputs answers the whole response, with errorCode
        // 0 and null outputs.
        Assert.Equal((0, null), ((int)noInputs["errorCode"], (string)noInputs["outputs"]));
        var unknown = await Json("POST", "workflow/77/Action/Execute?outputOnly=true", StartXml, "application/xml");
        Assert.Equal("workflow [77] not found", (string)unknown["errorMessage"]);
    }

    [Fact]
    public async Task WebApiTakesXmlJsonOrQueryInputs()
    {
        Assert.Equal((200, "<outputs>\n  <a>1</a>\n</outputs>"), await Send("POST", "wapi/DRFailover", "<inputs><a>1</a></inputs>", "application/xml"));
        // JSON numbers come back as strings in the outputs.
        Assert.Equal((200, "{\"outputs\":{\"a\":\"1\",\"b\":\"x\"}}"), await Send("POST", "wapi/DRFailover", "{\"a\":1,\"b\":\"x\"}", accept: "application/json"));
        Assert.Equal((200, "{\"outputs\":{\"a\":\"1\",\"b\":\"2\"}}"), await Send("GET", "wapi/DRFailover?a=1&b=2", accept: "application/json"));
        // With no Accept header the answer is XML, holding only the query inputs.
        Assert.Equal("<outputs>\n  <b>2</b>\n</outputs>", (await Send("GET", "wapi/DRFailover?b=2")).body);
    }

    [Fact]
    public async Task WorkflowMessagesAreAnsweredWrappedOrAsTheyAre()
    {
        var completed = await Json("POST", "workflow", "<StartWorkflow><workflow><workflowId>1</workflowId></workflow></StartWorkflow>", "application/xml");
        // The reply is wrapped, with messageType 0 and the response XML in message.
        Assert.Equal((0, "<GenericResp><errorCode>0</errorCode></GenericResp>"), ((int)completed["messageType"], (string)completed["message"]));
        var error = await Json("POST", "ExecuteWorkflow", "<DeleteWorkflow><workflow><workflowId>55</workflowId></workflow></DeleteWorkflow>", "application/xml");
        Assert.Contains("<errorMessage>workflow [55] not found</errorMessage>", (string)error["message"]);
        var deleted = await Json("POST", "WorkflowRequest", "<DeleteWorkflow><workflow><workflowId>2</workflowId></workflow></DeleteWorkflow>", "application/xml");
        Assert.Contains("<errorCode>0</errorCode>", (string)deleted["message"]);
        var definition = await Json("POST", "WorkflowInteraction", "<GetWorkflowRequest><workflow><workflowId>1</workflowId></workflow></GetWorkflowRequest>", "application/xml");
        Assert.Equal("DRFailover", (string)definition["name"]);
        // An unknown message root gives status 500 rather than a wrapped error.
        Assert.Equal(500, (await Send("POST", "workflow", "<NoSuchMessage/>", "application/xml")).status);
    }

    [Fact]
    public async Task UploadedFileIsSavedAsAWorkflow()
    {
        var saved = await Json("POST", "workflow/File", "<WorkflowDefinition><name>Uploaded</name></WorkflowDefinition>", "application/xml");
        // A first upload is expected to get id 3 and version 1.
        Assert.Equal((3, 1), ((int)saved["workflowId"], (int)saved["version"]));
        Assert.Contains("Uploaded", (await Get("workflow"))["items"].Select(w => (string)w["name"]));
    }

    [Fact]
    public async Task DeployGoesToTheNamedOrTheUsersClient()
    {
        await Json("POST", "workflow/1/Action/Deploy?clientId=1");
        await Json("POST", "workflow/1/Action/Deploy?clientName=mediaagent", token: "admin-token");
        // With no client given, the deploy goes to the requesting user's client.
        await Json("POST", "workflow/1/Action/Deploy");
        var history = (await Get("workflow/1/history"))["items"];
        Assert.Equal(new[] { "commserve", "mediaagent", "mediaagent" }, history.Select(h => (string)h["detail"]));
        // History records the user behind the token.
        Assert.Equal("admin", (string)history[1]["user"]);
        Assert.Equal("client [nope] not found", (string)(await Json("POST", "workflow/1/Action/Deploy?clientName=nope"))["errorMessage"]);
        // The admin user has no client of its own, so the deploy fails.
        Assert.StartsWith("no client given", (string)(await Json("POST", "workflow/1/Action/Deploy", token: "admin-token"))["errorMessage"]);
    }
}
