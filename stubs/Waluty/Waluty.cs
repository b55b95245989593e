// Stand-in for the host's currencies and exchange tables (Soneta.Waluty): no job reaches an amount
// in another currency, so the table holds no rates and converts one to one. Written from how the
// add-on uses it.
using System.Collections.Generic;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Waluty
{
    public class Waluta
    {
        internal Waluta(string symbol) => this.Symbol = symbol;

        public string Symbol { get; }
    }

    public class WalutyModule : Module
    {
        internal WalutyModule(Session session) : base(session)
        {
        }

        public static WalutyModule GetInstance(ISessionable session) => session.Session.Get<WalutyModule>();

        public WalutyTable Waluty { get; } = new WalutyTable();

        public TabelaKursowa Tabela { get; } = new TabelaKursowa();
    }

    public class WalutyTable
    {
        private readonly Dictionary<string, Waluta> waluty = new Dictionary<string, Waluta>();

        public WgSymboluKey WgSymbolu => new WgSymboluKey(this);

        public class WgSymboluKey
        {
            private readonly WalutyTable table;

            internal WgSymboluKey(WalutyTable table) => this.table = table;

            public Waluta this[string symbol]
            {
                get
                {
                    if (!this.table.waluty.TryGetValue(symbol, out var waluta))
                        this.table.waluty[symbol] = waluta = new Waluta(symbol);
                    return waluta;
                }
            }
        }
    }

    public class TabelaKursowa
    {
        public KursWaluty Kurs(Waluta waluta, Date data, bool flag) => new KursWaluty(1.0);

        /// <summary>The value in PLN.</summary>
        public Currency Przelicz(Currency value, Date data) => value.Symbol == "PLN"
            ? value
            : new Currency((decimal)this.Kurs(new Waluta(value.Symbol), data, true).PrzeliczZ((double)value.Value), "PLN");
    }

    public class KursWaluty
    {
        internal KursWaluty(double kurs) => this.KursFaktyczny = kurs;

        public double KursFaktyczny { get; }

        /// <summary>Converts an amount in the currency into PLN.</summary>
        public double PrzeliczZ(double value) => value * this.KursFaktyczny;
    }
}
