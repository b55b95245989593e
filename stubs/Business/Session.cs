// Stand-in for the host's session (Soneta.Business): holds modules, tables, keys, verifiers,
// services and the configuration tree in memory. Written from how the add-on uses it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Soneta.Config;
using Soneta.Kalend;

namespace Soneta.Business
{
    public interface ISessionable
    {
        Session Session { get; }
    }

    public interface ITransaction : IDisposable
    {
        void CommitUI();
    }

    public class Session : ISessionable, IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public Session()
        {
            this.Modules = new ModuleCollection(this);
            this.Tables = new TableCollection(this);
            this.Keys = new KeyCollection(this);
            this.Verifiers = new VerifierCollection();
            this.ConfigRoot = new CfgNode(this, "Root", CfgNodeType.Node);
            // As the host does, the session hands in an overtime service; its plain answers are
            // Time.Empty ("no override"), so the calculators apply their own rules.
            this.AddService(typeof(IKalkulatorNadgodzinService), new KalkulatorNadgodzinService());
        }

        Session ISessionable.Session => this;

        public ModuleCollection Modules { get; }

        public TableCollection Tables { get; }

        public KeyCollection Keys { get; }

        public VerifierCollection Verifiers { get; }

        internal CfgNode ConfigRoot { get; }

        /// <summary>The host module of the given type, created once per session.</summary>
        public T Get<T>() where T : Module => this.Modules.Get<T>();

        public void AddService(Type type, object service) => this.services[type] = service;

        public object GetService(Type serviceType) => this.services.TryGetValue(serviceType, out var service) ? service : null;

        public ITransaction Logout(bool editMode) => new Transaction(this);

        /// <summary>
        /// Checks the pending verifiers. Rows whose verifier fails are refused (an added row is
        /// removed) and the first failure is thrown; every other change stays.
        /// </summary>
        public void Save()
        {
            var failed = this.Verifiers.Failed().ToList();
            this.Verifiers.Clear();
            foreach (var verifier in failed)
                if (verifier.Row is Row row && row.State == RowState.Added)
                    row.Table.Remove(row);
            this.Tables.AcceptChanges();
            if (failed.Count > 0)
                throw new RowException(failed[0].Row, failed[0].Description);
        }

        private class Transaction : ITransaction
        {
            private readonly Session session;

            public Transaction(Session session) => this.session = session;

            public void CommitUI() => this.session.Save();

            public void Dispose()
            {
            }
        }
    }

    public abstract class Module : ISessionable
    {
        protected Module(Session session) => this.Session = session;

        public Session Session { get; }
    }

    public class ModuleInfo
    {
        internal readonly Func<Session, Module> Creator;

        public ModuleInfo(Func<Session, Module> creator) => this.Creator = creator;
    }

    public class ModuleCollection
    {
        private readonly Session session;
        private readonly Dictionary<object, Module> modules = new Dictionary<object, Module>();

        internal ModuleCollection(Session session) => this.session = session;

        public Module this[ModuleInfo info]
        {
            get
            {
                if (!this.modules.TryGetValue(info, out var module))
                    this.modules[info] = module = info.Creator(this.session);
                return module;
            }
        }

        internal T Get<T>() where T : Module
        {
            if (!this.modules.TryGetValue(typeof(T), out var module))
                this.modules[typeof(T)] = module = (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this.session }, null);
            return (T)module;
        }

        internal IEnumerable<Module> All => this.modules.Values;
    }
}
