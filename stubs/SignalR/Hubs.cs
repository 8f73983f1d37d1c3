// Stand-in for ASP.NET SignalR 2's hub surface (Hub, HubName, HubMethodName, HubConfiguration,
// GlobalHost.ConnectionManager, MapSignalR). Hubs are reached through the plain HTTP transport in
// HubTransport.cs; Clients.All queues a call for every connected client.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hubs;
using Owin;

namespace Microsoft.AspNet.SignalR.Hubs
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class HubNameAttribute : Attribute
    {
        public HubNameAttribute(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HubMethodNameAttribute : Attribute
    {
        public HubMethodNameAttribute(string methodName)
        {
            MethodName = methodName;
        }

        public string MethodName { get; private set; }
    }

    /// <summary>
    /// SignalR's version also has Client, Clients, Group, Groups, AllExcept and User; only All is
    /// here.
    /// </summary>
    public interface IHubConnectionContext<T>
    {
        T All { get; }
    }
}

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Lacks the Context, Clients and Groups that SignalR's Hub carries.
    /// </summary>
    public abstract class Hub
    {
        public virtual Task OnConnected() { return Task.FromResult(0); }
        public virtual Task OnDisconnected(bool stopCalled) { return Task.FromResult(0); }
        public virtual Task OnReconnected() { return Task.FromResult(0); }
    }

    public class HubConfiguration
    {
        public bool EnableDetailedErrors { get; set; }
        public bool EnableJSONP { get; set; }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    /// <summary>A client call queued for a connection: hub, method and arguments.</summary>
    public class ClientMessage
    {
        public string Hub { get; set; }
        public string Method { get; set; }
        public object[] Args { get; set; }
    }

    /// <summary>The connected clients, each with the calls queued for it.</summary>
    public class ConnectionManager : IConnectionManager
    {
        internal readonly ConcurrentDictionary<string, BlockingCollection<ClientMessage>> Connections =
            new ConcurrentDictionary<string, BlockingCollection<ClientMessage>>();

        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext(this, HubTransport.HubName(typeof(T)));
        }

        internal void Broadcast(ClientMessage message)
        {
            // Every connection gets the call whatever hub it uses, since connections here are not
            // tied to hubs; SignalR sends only to clients of that hub.
            foreach (var queue in Connections.Values)
                queue.Add(message);
        }

        private class HubContext : IHubContext, IHubConnectionContext<object>
        {
            private readonly ConnectionManager _manager;
            private readonly string _hubName;

            public HubContext(ConnectionManager manager, string hubName)
            {
                _manager = manager;
                _hubName = hubName;
            }

            public IHubConnectionContext<dynamic> Clients { get { return this; } }

            public object All { get { return new AllClients(_manager, _hubName); } }
        }

        private class AllClients : DynamicObject
        {
            private readonly ConnectionManager _manager;
            private readonly string _hubName;

            public AllClients(ConnectionManager manager, string hubName)
            {
                _manager = manager;
                _hubName = hubName;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                _manager.Broadcast(new ClientMessage { Hub = _hubName, Method = binder.Name, Args = args });
                result = Task.FromResult(0);
                return true;
            }
        }
    }

    public static class GlobalHost
    {
        private static readonly ConnectionManager Manager = new ConnectionManager();

        public static IConnectionManager ConnectionManager { get { return Manager; } }

        internal static ConnectionManager Connections { get { return Manager; } }
    }
}

namespace Owin
{
    public static class SignalRAppBuilderExtensions
    {
        /// <summary>
        /// Adds no OWIN middleware, unlike SignalR: it sets a static handler and configuration, so
        /// the last call sets them for the whole process.
        /// </summary>
        public static IAppBuilder MapSignalR(this IAppBuilder app, Microsoft.AspNet.SignalR.HubConfiguration configuration)
        {
            Microsoft.AspNet.SignalR.HubTransport.Configuration = configuration;
            Microsoft.Owin.Host.SystemWeb.OwinHttpModule.SignalRHandler = () => new Microsoft.AspNet.SignalR.HubTransport();
            app.Properties[typeof(Microsoft.AspNet.SignalR.HubConfiguration).FullName] = configuration;
            return app;
        }
    }
}
