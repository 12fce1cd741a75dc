using System;
using GALLANIX.WebServer.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using XmlManagedMsg;

namespace GALLANIX.WebServer.Controllers
{
    // the session of a request: the user signed in with the token of its Authtoken header
    public class WebSessionInfo
    {
        private HttpContext Context;
        private CommServUser User;

        public WebSessionInfo(HttpContext context)
        {
            Context = context;
            // A missing Authtoken header converts to a null string, and several values are joined
            // with commas. User stays null when no token matches.
            User = CommServRef.GetUserByToken(context.Request.Headers["Authtoken"]);
        }

        /// <summary>
        /// Locale 0 when no user is signed in.
        /// </summary>
        public int LocaleId => User == null ? 0 : User.localeId;

        public IQueryCollection Parameters => Context.Request.Query;

        public void GetLoggedInUserInfo(out Guid sessionId, out int userId, out string userName)
        {
            // Always Guid.Empty: no session id is kept here.
            sessionId = Guid.Empty;
            userId = User == null ? 0 : User.id;
            userName = User == null ? string.Empty : User.name;
        }
    }

    public abstract class CVControllerBase : ControllerBase
    {
        protected WebSessionInfo WebSessionInfo { get; }
        protected Logger Logger { get; } = new Logger();

        public CVControllerBase(IServiceProvider provider)
        {
            // The HttpContext is read once, when the controller is built, so IHttpContextAccessor
            // must be registered; GetService returns null otherwise and this line throws.
            WebSessionInfo = new WebSessionInfo(provider.GetService<IHttpContextAccessor>().HttpContext);
        }

        protected T GetConvertParameter<T>(string name, T defaultValue)
        {
            return ConvertValue(WebSessionInfo.Parameters[name], defaultValue);
        }

        protected T GetConvertHeaderValue<T>(string name, T defaultValue)
        {
            return ConvertValue(Request.Headers[name], defaultValue);
        }

        private static T ConvertValue<T>(StringValues value, T defaultValue)
        {
            // A missing or empty value gives defaultValue, but a value that does not parse throws
            // FormatException rather than falling back. For example, "?id=5" gives 5 for int and
            // "?id=" gives the default. Repeated values arrive comma-joined, such as "1,2", and do
            // not parse as numbers.
            return StringValues.IsNullOrEmpty(value) ? defaultValue : (T)Convert.ChangeType(value.ToString(), typeof(T));
        }

        // sends the message to the CommServ; a failed request comes back as an error response
        protected ProcessingInfoBase ProcessMessage(ProcessingInfoBase msg, int userId, int localeId)
        {
            (int requestStatus, ProcessingInfoBase responseMsg) result = CommServRef.HandleMessageAppManager(msg, true, userId, localeId);
            // A failed request is turned into an answer, not an exception: the status becomes
            // errorCode and any responseMsg is dropped.
            if (result.requestStatus != (int)ErrorCode.ErrorNone)
            {
                return new EVGuiMsg.GenericResp() { errorCode = result.requestStatus, errorMessage = $"failed to process {msg.GetType().Name}" };
            }
            return result.responseMsg;
        }
    }
}
