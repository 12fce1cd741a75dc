using Xunit;

public class WorkflowDefinitionTests : WebServerTest
{
    [Fact]
    public async Task ListsNewestDefinitionsHiddenOnlyWhenAsked()
    {
        // Of the two stored workflows, only DRFailover is listed by default, because the other is
        // hidden.
        Assert.Equal(new[] { "DRFailover" }, (await Get("workflow"))["items"].Select(w => (string)w["name"]));
        Assert.Equal(2, (int)(await Get("workflow?showHidden=true"))["count"]);
        // A smart folder is never found, which gives 500.
        Assert.Equal(500, (await Send("GET", "workflow?folderId=3")).status);
    }

    [Fact]
    public async Task GetsWorkflowByIdOrNameAndVersion()
    {
        // Saving with workflowId 1 makes version 2. Lookup by name gives that newest version,
        // while version=1 still holds the old description.
        await Json("PUT", "workflow", "<WorkflowDefinition><workflowId>1</workflowId><name>DRFailover</name><description>v2</description></WorkflowDefinition>", "application/xml");
        Assert.Equal("v2", (string)(await Get("workflow/DRFailover"))["description"]);
        Assert.Equal("fails a DR group over", (string)(await Get("workflow/1?version=1"))["description"]);
        Assert.Equal(2, (int)(await Get("workflow/1/definition/2"))["version"]);
        // Only versions 1 and 2 exist after the save.
        Assert.Equal(500, (await Send("GET", "workflow/1?version=3")).status);
        Assert.Equal(500, (await Send("GET", "workflow/NoSuchWorkflow")).status);
    }

    [Fact]
    public async Task ExportZeroesTheAnswersIdNotTheStoredOne()
    {
        // Export zeroes workflowId in the answer only. The lookup after it shows the stored id is
        // still 1.
        Assert.Equal(0, (int)(await Get("workflow/1/definition?export=true"))["workflowId"]);
        Assert.Equal(0, (int)(await Get("workflow/1/definition/1?export=true"))["workflowId"]);
        Assert.Equal(1, (int)(await Get("workflow/DRFailover/definition"))["workflowId"]);
    }

    [Fact]
    public async Task ChangesAreRecordedInHistoryWithTheirUser()
    {
        await Json("POST", "workflow/1/takeownership");
        // No token means the change is recorded with an empty user name, as the second history
        // entry shows.
        await Json("PUT", "workflow/1/comment", "{\"comment\":\"looks good\"}", token: null);
        await Json("PUT", "workflow/DRFailover/properties", "{\"description\":\"changed\",\"hidden\":true}");
        // The XML body is recorded unchanged as the entry's detail.
        await Json("PUT", "workflow/1/configuration", "<config><retries>3</retries></config>", "application/xml");
        var history = (await Get("workflow/1/history"))["items"];
        Assert.Equal(new[] { "SetWorkflowOwner", "SetWorkflowComment", "SetWorkflowProperties", "SetConfigurationSettings" }, history.Select(h => (string)h["name"]));
        Assert.Equal(new[] { "operator", "", "operator", "operator" }, history.Select(h => (string)h["user"]));
        Assert.Equal("looks good", (string)history[1]["detail"]);
        Assert.Equal("<config><retries>3</retries></config>", (string)history[3]["detail"]);
        var workflow = await Get("workflow/1");
        Assert.Equal("changed", (string)workflow["description"]);
        Assert.True((bool)workflow["hidden"]);
    }

    [Fact]
    public async Task CloneMakesANewWorkflowAndLeavesTheOriginal()
    {
        var clone = await Json("POST", "workflow/1/clone?newname=DRCopy");
        // The clone takes the next id after the highest stored one: 2 + 1 = 3.
        Assert.Equal(3, (int)clone["workflowId"]);
        var original = await Get("workflow/1");
        Assert.Equal("DRFailover", (string)original["name"]);
        Assert.NotEqual((string)original["uniqueGuid"], (string)clone["uniqueGuid"]);
        // Without newname, the answer is 500 with exactly this body.
        Assert.Equal((500, "invalid new name"), await Send("POST", "workflow/1/clone"));
        // PurgeLogs is the name of the other stored workflow.
        Assert.Contains("taken", (await Send("POST", "workflow/1/clone?newname=PurgeLogs")).body);
        Assert.Equal(500, (await Send("POST", "workflow/9/clone?newname=X")).status);
    }

    [Fact]
    public async Task SaveMakesNewWorkflowsOrVersionsAndDeleteRemoves()
    {
        var saved = await Json("PUT", "workflow", "{\"workflowId\":0,\"name\":\"Fresh\"}");
        // Workflow id 0 makes a new workflow with the next free id and version 1. The same name a
        // second time gives 500.
        Assert.Equal((3, 1), ((int)saved["workflowId"], (int)saved["version"]));
        Assert.Equal(500, (await Send("PUT", "workflow", "{\"workflowId\":0,\"name\":\"Fresh\"}")).status);
        // Saving with id 3 adds version 2 of that workflow.
        var again = await Json("PUT", "workflow", "<WorkflowDefinition><workflowId>3</workflowId><name>Fresh</name></WorkflowDefinition>", "application/xml");
        Assert.Equal(2, (int)again["version"]);
        // Delete by name removes every version, so id 3 is no longer found.
        await Json("DELETE", "workflow/Fresh");
        Assert.Equal(500, (await Send("GET", "workflow/3")).status);
    }

    [Fact]
    public async Task OldListsAnswerExecutableWorkflows()
    {
        // An empty request lists both workflows, hidden ones too.
        Assert.Equal(2, (await Json("POST", "GetWorkflows", "{}"))["workflows"].Count());
        // This failure comes back as 200, with the error code and message in the body.
        var error = await Json("POST", "GetWorkflows", "{\"workflow\":{\"workflowId\":99}}");
        Assert.Equal((1, "workflow [99] not found"), ((int)error["errorCode"], (string)error["errorMessage"]));
        Assert.Equal(2, (await Get("workflows"))["workflows"].Count());
        // Workflow 2 is PurgeLogs, the hidden one, which is still executable.
        Assert.Equal("PurgeLogs", (string)(await Get("workflows/2"))["workflows"][0]["workflowName"]);
    }
}
