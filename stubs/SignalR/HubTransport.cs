// Stand-in for SignalR's transports: a plain HTTP transport under /signalr.
//   POST connect                     -> {"ConnectionId":"..."}
//   POST send?connectionId=..        body {"Hub":"jobNotificationHub","Method":"getRoutineJobNotifications","Args":[]}
//                                    -> {"Result":...} or {"Error":"..."}
//   GET  poll?connectionId=..        -> [{"Hub":..,"Method":..,"Args":[..]}], the calls sent to the
//                                       client since the last poll (waits up to 20 s for one)
//   POST disconnect?connectionId=..
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.AspNet.SignalR
{
    public class HubTransport : IHttpHandler
    {
        public static HubConfiguration Configuration { get; set; }

        public bool IsReusable { get { return true; } }

        public static string HubName(Type hubType)
        {
            var attribute = hubType.GetCustomAttribute<HubNameAttribute>();
            return attribute == null ? hubType.Name : attribute.HubName;
        }

        public void ProcessRequest(HttpContext context)
        {
            ProcessRequest(new HttpContextWrapper(context));
        }

        public void ProcessRequest(HttpContextBase context)
        {
            var connections = GlobalHost.Connections.Connections;
            var command = context.Request.Path.TrimEnd('/').Split('/').Last().ToLowerInvariant();
            var connectionId = context.Request.QueryString["connectionId"];
            BlockingCollection<ClientMessage> queue = null;
            if (command != "connect" && (connectionId == null || !connections.TryGetValue(connectionId, out queue)))
            {
                context.Response.StatusCode = 404;
                return;
            }
            object answer;
            switch (command)
            {
                case "connect":
                    // SignalR would also call OnConnected on the hubs here, and OnDisconnected on
                    // disconnect; this transport calls neither.
                    connectionId = Guid.NewGuid().ToString("N");
                    connections[connectionId] = new BlockingCollection<ClientMessage>();
                    answer = new { ConnectionId = connectionId };
                    break;
                case "send":
                    answer = Invoke(JObject.Parse(new StreamReader(context.Request.InputStream).ReadToEnd()));
                    break;
                case "poll":
                    var messages = new List<ClientMessage>();
                    ClientMessage message;
                    if (queue.TryTake(out message, TimeSpan.FromSeconds(20)))
                        for (messages.Add(message); queue.TryTake(out message); )
                            messages.Add(message);
                    answer = messages;
                    break;
                case "disconnect":
                    connections.TryRemove(connectionId, out queue);
                    answer = new { };
                    break;
                default:
                    context.Response.StatusCode = 404;
                    return;
            }
            context.Response.ContentType = "application/json";
            context.Response.Write(JsonConvert.SerializeObject(answer));
        }

        private static object Invoke(JObject call)
        {
            var hubName = (string)call["Hub"];
            var methodName = (string)call["Method"];
            // Hub and method names match case-insensitively, as in SignalR, but the first method
            // with the name is taken whatever its parameters.
            var hubType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .FirstOrDefault(t => typeof(Hub).IsAssignableFrom(t) && !t.IsAbstract && string.Equals(HubName(t), hubName, StringComparison.OrdinalIgnoreCase));
            var method = hubType == null ? null : hubType.GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                string.Equals(m.GetCustomAttribute<HubMethodNameAttribute>() == null ? m.Name : m.GetCustomAttribute<HubMethodNameAttribute>().MethodName, methodName, StringComparison.OrdinalIgnoreCase));
            if (method == null)
                return new { Error = "'" + methodName + "' method could not be resolved on hub '" + hubName + "'." };
            var args = (call["Args"] as JArray ?? new JArray()).ToList();
            var parameters = method.GetParameters();
            try
            {
                // Missing arguments become null and extra ones are dropped, where SignalR matches
                // the argument count and refuses a mismatch.
                var values = parameters.Select((p, i) => i < args.Count ? args[i].ToObject(p.ParameterType) : null).ToArray();
                // SignalR sets the new hub's Context and Clients before the call; this stub's Hub
                // has neither.
                return new { Result = method.Invoke(Activator.CreateInstance(hubType), values) };
            }
            catch (TargetInvocationException e)
            {
                var detailed = Configuration != null && Configuration.EnableDetailedErrors;
                return new { Error = detailed ? e.InnerException.Message : "There was an error invoking Hub method '" + hubName + "." + methodName + "'." };
            }
        }
    }
}
