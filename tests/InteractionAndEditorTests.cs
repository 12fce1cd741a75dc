using Xunit;

public class InteractionAndEditorTests : WebServerTest
{
    [Fact]
    public async Task ListsInteractionsOfAllOrOneWorkflow()
    {
        // Only workflow 1's interactions are listed here, and interaction 1 belongs to it. Both
        // counts below cover every workflow.
        Assert.Equal(new[] { 1 }, (await Get("workflow/1/actions"))["items"].Select(i => (int)i["id"]));
        // The newer and older routes must answer with the same count.
        Assert.Equal(2, (int)(await Get("workflow/interaction"))["count"]);
        Assert.Equal(2, (int)(await Get("WorkflowInteractions"))["count"]);
        Assert.Equal(2, (int)(await Get("workflow/overview"))["count"]);
        Assert.Equal(2, (int)(await Get("InteractionOverview"))["count"]);
    }

    [Fact]
    public async Task GetsOneInteractionById()
    {
        Assert.Equal("Confirm the log purge", (string)(await Get("workflow/interaction/2"))["name"]);
        Assert.Equal(1, (int)(await Get("WorkflowInteraction/1"))["workflowId"]);
        // An unknown interaction id gives 500, not 404.
        Assert.Equal(500, (await Send("GET", "workflow/interaction/9")).status);
    }

    [Fact]
    public async Task SchedulesKeepWorkflowTasksOfTheDRGroup()
    {
        Assert.Equal(new[] { 1, 2 }, (await Get("workflow/1/Schedules"))["tasks"].Select(t => (int)t["taskId"]));
        // A drGroupId keeps only the tasks that carry it; a value no task carries leaves an empty
        // list.
        Assert.Equal(new[] { 1 }, (await Get("workflow/1/Schedules?drGroupId=7"))["tasks"].Select(t => (int)t["taskId"]));
        Assert.Empty((await Get("workflow/1/Schedules?drGroupId=8"))["tasks"]);
        // Workflow 0 lists the tasks of every workflow.
        Assert.Equal(new[] { 1, 2 }, (await Get("workflow/0/Schedules"))["tasks"].Select(t => (int)t["taskId"]));
        // An unknown workflow gives 500 rather than an empty list.
        Assert.Equal(500, (await Send("GET", "workflow/99/Schedules")).status);
    }

    [Fact]
    public async Task EditorListsComeFromTheCommServ()
    {
        Assert.Equal("commcell-main", (string)(await Get("workflow_editor/commcells"))["items"][0]["name"]);
        Assert.Equal(3, (int)(await Get("workflow_editor/activities"))["count"]);
        Assert.Equal("commserve", (string)(await Get("workflow_editor/engines"))["items"][0]["name"]);
    }

    [Fact]
    public async Task ApprovalSettingsAreReplaced()
    {
        Assert.Equal("approvals@localhost", (string)(await Get("workflow_editor/approval"))["emailAddress"]);
        // The PUT replaces both settings. enabled false must come back false and not keep the
        // stored value.
        await Json("PUT", "workflow_editor/approval", "{\"enabled\":false,\"emailAddress\":\"ops@localhost\"}");
        var approval = await Get("workflow_editor/approval");
        Assert.Equal((false, "ops@localhost"), ((bool)approval["enabled"], (string)approval["emailAddress"]));
    }
}
