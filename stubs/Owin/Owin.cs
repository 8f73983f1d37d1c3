// Stand-in for the OWIN startup surface (Owin.IAppBuilder, Microsoft.Owin.OwinStartupAttribute,
// Microsoft.Owin.Infrastructure.SystemClock): the app builder only records what Startup hands
// it, for the System.Web host (OwinHost) to run.
using System;
using System.Collections.Generic;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }
    }

    public class AppBuilder : IAppBuilder
    {
        private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();

        public IDictionary<string, object> Properties { get { return _properties; } }
    }
}

namespace Microsoft.Owin
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }
}

namespace Microsoft.Owin.Infrastructure
{
    public class SystemClock
    {
        public DateTimeOffset UtcNow
        {
            get { return DateTimeOffset.UtcNow; }
        }
    }
}
