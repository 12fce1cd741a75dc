using System.Text;
using GALLANIX.WebServer;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Mvc.Formatters;

// the web server: its CommServ state, controllers with their formatters, and services
var builder = WebApplication.CreateBuilder(args);
CommServRef.Load(builder.Configuration["CommServState"] ?? Path.Combine(AppContext.BaseDirectory, "commserv.xml"));

builder.Services.AddControllers(options =>
{
    // a [FromBody] string gets the raw body and a string answer is written as it is, whatever the content types
    options.InputFormatters.Insert(0, new RawStringInputFormatter());
    var rawOutput = new StringOutputFormatter();
    rawOutput.SupportedMediaTypes.Add("application/json");
    rawOutput.SupportedMediaTypes.Add("application/xml");
    options.OutputFormatters.Insert(0, rawOutput);
}).AddNewtonsoftJson().AddXmlSerializerFormatters();
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<IXMLMessageHelperService, XMLMessageHelperService>();
builder.Services.AddSingleton<IWorkflowDbContext, WorkflowDbContext>();

var app = builder.Build();
app.MapControllers();
app.Run();

public class RawStringInputFormatter : TextInputFormatter
{
    public RawStringInputFormatter()
    {
        SupportedMediaTypes.Add("*/*");
        SupportedEncodings.Add(Encoding.UTF8);
    }

    protected override bool CanReadType(Type type) => type == typeof(string);

    public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, Encoding encoding)
    {
        using (var reader = new StreamReader(context.HttpContext.Request.Body, encoding))
        {
            return InputFormatterResult.Success(await reader.ReadToEndAsync());
        }
    }
}
