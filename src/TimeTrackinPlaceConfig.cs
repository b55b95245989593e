/*
 * Reads and writes three enum settings, each stored as an integer attribute on the configuration
 * node path TimeTrackiConfig/TimeTrackinPlaceConfig under the session's configuration root.
 * Getters walk that path without creating anything and return a default when any step is absent.
 * Setters create the missing nodes, then add or overwrite the attribute inside a transaction that
 * they commit.
 */
using Soneta.Business;
using Soneta.Config;
using System;

namespace dorbenor.timetracking.place
{
    public class TimeTrackinPlaceConfig
    {
        readonly CfgNode _root;

        /// <summary>
        /// Only the configuration root is kept; every getter walks down from it, and setters also
        /// reach the session through it.
        /// </summary>
        public TimeTrackinPlaceConfig(Session session)
        {
            CfgManager manager = new CfgManager(session);

            this._root = manager.Root;
        }

        public Enum.RodzajRozliczen NadgodzinyRodzajRozliczen
        {
            get
            {
                // Reads as WgDaty until a value has been written.
                return GetValue("NadgodzinyRodzajRozliczen", Enum.RodzajRozliczen.WgDaty);
            }
            set
            {
                // The enum is written as its int value, matching the _int attribute type.
                SetValue("NadgodzinyRodzajRozliczen", (int)value, AttributeType._int);
            }
        }
        public Enum.NocneRozliczenie NocneRozliczenie
        {
            get
            {
                return GetValue("NocneRozliczenie", Enum.NocneRozliczenie.WgZasadniczej);
            }
            set
            {
                SetValue("NocneRozliczenie", (int)value, AttributeType._int);
            }
        }
        public Enum.NadgodzinySobotaRozliczenie NadgodzinySobotaRozliczenie
        {
            get
            {
                return GetValue("NadgodzinySobotaRozliczenie", Enum.NadgodzinySobotaRozliczenie.WgKodeksu);
            }
            set
            {
                SetValue("NadgodzinySobotaRozliczenie", (int)value, AttributeType._int);
            }
        }
        void SetValue<T>(string name, T value, AttributeType type)
        {
            using (ITransaction tran = this._root.Session.Logout(true))
            {
                // Missing nodes are created on demand, so the first write also builds the path
                // that GetValue walks.
                CfgNode parent1 = this._root.FindSubNode("TimeTrackiConfig", false) ?? this._root.AddNode("TimeTrackiConfig", CfgNodeType.Node);
                CfgNode parent2 = parent1.FindSubNode("TimeTrackinPlaceConfig", false) ?? parent1.AddNode("TimeTrackinPlaceConfig", CfgNodeType.Leaf);

                CfgAttribute attr = parent2.FindAttribute(name, false);
                // A new attribute is added with the given type; an existing one keeps its type and
                // only gets a new value.
                if (attr == null)
                    parent2.AddAttribute(name: name, type: type, value: value);
                else
                    attr.Value = value;

                tran.CommitUI();
            }
        }

        /// <summary>
        /// Returns def when either node or the attribute is missing, so an unsaved setting reads as
        /// the default its property passes.
        /// </summary>
        T GetValue<T>(string name, T def)
        {
            CfgNode parent1 = this._root.FindSubNode("TimeTrackiConfig", false);

            if (parent1 == null)
                return def;

            CfgNode parent2 = parent1.FindSubNode("TimeTrackinPlaceConfig", false);

            if (parent2 == null)
                return def;

            CfgAttribute attr = parent2.FindAttribute(name, false);
            // The cast through object unboxes the stored value into the enum type the calling
            // property asks for.
            if (attr != null)
                return (T)(object)attr.Value;

            return def;
        }
    }
}
