/*
 * Reads text log files, keeps only lines that carry both a magic number and a market-order flag,
 * parses each such line into an order object, and turns the orders into three tables of one shared
 * DataSet. The caller fills m_aFiles with paths and then calls m_load, which parses into m_aOrders
 * and then calls calcula_datasets. The DataSet holds a per-order listing plus two summaries that
 * count trades and average spread and slippage: one grouped by account, user and market-order
 * flag, the other by symbol, user and flag. Orders pile up across loads until m_clean empties the
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;

namespace BraraDor
{
    class SYTETOR_Manager
    {
        /// <summary>
        /// Paths that m_load reads, in list order; this class only reads and clears the list.
        /// </summary>
        public List<string> m_aFiles;
        /// <summary>
        /// Parsed orders. m_load appends to this list, and calcula_datasets rebuilds every table
        /// from the whole list.
        /// </summary>
        public List<SYTETOR_Order> m_aOrders;
        /// <summary>
        /// Holds trade_list and the two summary tables; their tables and columns are created on
        /// first use and kept across rebuilds.
        /// </summary>
        public DataSet m_dataset;
        public SYTETOR_Manager()
        {
            m_aFiles = new List<string>();
            m_aOrders = new List<SYTETOR_Order>();
            m_dataset = new DataSet();
        }
        /// <summary>
        /// Empties the file and order lists but leaves the DataSet rows in place until the next
        /// calcula_datasets call.
        /// </summary>
        public void m_clean()
        {
            m_aFiles.Clear();
            m_aOrders.Clear();
        }
        
       
        /// <summary>
        /// Finds the first '|'-separated item that contains name, then parses the text after that
        /// item's first colon; for example, "Ticket:4711" gives 4711. Returns 0 when no item
        /// contains name or the matching item has no colon. It also returns 0 when parsing fails,
        /// because int.TryParse writes 0 on failure. Leading and trailing spaces around the number
        /// are accepted.
        /// </summary>
        private int m_read_int(string[] items, string name)
        {
            int retVal = 0;
            for (var i = 0; i < items.Count(); i++)
            {
                var pos = items[i].IndexOf(name);
                if (pos < 0) continue;
                pos = items[i].IndexOf(":");
                if (pos < 0) continue;
                string value = items[i].Substring(pos + 1);
                int.TryParse(value, out retVal);
                break;
            }
            return retVal;
        }
        /// <summary>
        /// Uses the same search as m_read_int. It falls back to the current time only when no item
        /// matches; a matching item that fails to parse leaves DateTime.MinValue. Parsing uses the
        /// current culture.
        /// </summary>
        private DateTime m_read_datetime(string[] items, string name)
        {
            DateTime retVal = System.DateTime.Now;
            for (var i = 0; i < items.Count(); i++)
            {
                var pos = items[i].IndexOf(name);
                if (pos < 0) continue;
                pos = items[i].IndexOf(":");
                if (pos < 0) continue;
                string value = items[i].Substring(pos + 1);
                DateTime.TryParse(value, out retVal);
                break;
            }
            return retVal;
        }
        /// <summary>
        /// Uses the same search, but parses with the invariant culture so that a dot is the decimal
        /// separator on any locale; for example, "Bid: 1.0850" gives 1.085. Failure gives 0.
        /// </summary>
        private double m_read_double(string[] items, string name)
        {
            double retVal = 0.0;
            for (var i = 0; i < items.Count(); i++)
            {
                var pos = items[i].IndexOf(name);
                if (pos < 0) continue;
                pos = items[i].IndexOf(":");
                if (pos < 0) continue;
                string value = items[i].Substring(pos + 1);
                double.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out retVal);
                break;
            }
            return retVal;
        }
        /// <summary>
        /// Returns the raw text after the colon, spaces included, or an empty string when no item
        /// matches; for example, "Symbol:EURUSD" gives "EURUSD".
        /// </summary>
        private string m_read_string(string[] items, string name)
        {
            string retVal ="";
            for (var i = 0; i < items.Count(); i++)
            {
                var pos = items[i].IndexOf(name);
                if (pos < 0) continue;
                pos = items[i].IndexOf(":");
                if (pos < 0) continue;
                retVal = items[i].Substring(pos + 1);
                break;
            }
            return retVal;
        }

        /// <summary>
        /// Reads every listed file in full before parsing. A missing or unreadable file throws from
        /// File.ReadAllLines before any order is added. Returns true.
        /// </summary>
        public bool m_load()
        {
            int i;
            
            List<string> strings = new List<string>();
            for(i = 0; i<m_aFiles.Count; i++)
            {
                string path = m_aFiles[i];
                string[] lines = System.IO.File.ReadAllLines(path);
                
                foreach(string line in lines)
                {
                    // Only lines that contain both labels count as order records; every other log
                    // line is skipped.
                    if (line.IndexOf("Magic Number:") < 0) continue;
                    if (line.IndexOf("Is Market Order:") < 0) continue;
                    strings.Add(line);
                }
            }
            for(i = 0; i<strings.Count; i++)
            {
                // Fields are separated by '|' and written as label, colon, value. Each field is
                // looked up by its label, so the order of fields within a line does not matter.
                string[] items = strings[i].Split('|');
                SYTETOR_Order o = new SYTETOR_Order();
                // The order is added before its fields are set; because it is a reference, the
                // list entry sees the assignments below.
                m_aOrders.Add(o);
                o.account_id = m_read_int(items, "Account:");
                o.user_id = m_read_int(items, "UserID:");
                o.fecha = m_read_datetime(items, "Date:");
                o.order_id = m_read_int(items, "Ticket:");
                o.symbol = m_read_string(items, "Symbol:");
                o.lotsize = m_read_double(items, "Lotsize:");
                o.bid = m_read_double(items, "Bid:");
                o.ask = m_read_double(items, "Ask:");
                o.openprice = m_read_double(items, "Open Price:");
                o.spread = m_read_double(items, "Spread:");
                o.slippage = m_read_double(items, "Slippage:");
                o.order_type = m_read_int(items, "Order Type:");
                o.magicnumber = m_read_int(items, "Magic Number:");
                o.is_market_order = m_read_int(items, "Is Market Order:");
                // For this one symbol and account pair only, spread and slippage are divided by
                // ten before any table is built, so both the listing and the averages use the
                // scaled values; for example, a logged spread of 35 is stored as 3.5.
                if (o.symbol == "XAUUSD-STD" && o.account_id == 344682)
                {
                    o.spread = o.spread / 10.0;
                    o.slippage = o.slippage / 10.0;
                }
            }
            // Rebuilds from every order in m_aOrders, including orders from earlier loads that
            // m_clean did not remove.
            calcula_datasets();
            return true;
        }

        /// <summary>
        /// DataSet.Clear removes the rows of every table but keeps the tables and their columns.
        /// Each block below therefore creates its table only on the first call and afterwards just
        /// refills it. Returns true.
        /// </summary>
        public bool calcula_datasets()
        {
            m_dataset.Clear();
            var dt = m_dataset.Tables["trade_list"];
            if (dt == null)
            {
                m_dataset.Tables.Add(new DataTable("trade_list"));
                dt = m_dataset.Tables["trade_list"];
                dt.Columns.Add("Account", typeof(int));
                dt.Columns.Add("User ID", typeof(int));
                dt.Columns.Add("Date", typeof(DateTime));
                dt.Columns.Add("Ticket", typeof(int));
                dt.Columns.Add("Symbol", typeof(string));
                dt.Columns.Add("Size", typeof(double));
                dt.Columns.Add("Bid", typeof(double));
                dt.Columns.Add("Ask", typeof(double));
                dt.Columns.Add("Open", typeof(double));
                dt.Columns.Add("Spread", typeof(double));
                dt.Columns.Add("Slippage", typeof(double));
                dt.Columns.Add("Type", typeof(string));
                dt.Columns.Add("Pend.Or.", typeof(string));
                dt.Columns.Add("Magic", typeof(int));
            }
            for(var i = 0; i<m_aOrders.Count; i++)
            {
                SYTETOR_Order o = m_aOrders[i];
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                dr["Account"] = o.account_id;
                dr["User ID"] = o.user_id;
                dr["Date"] = o.fecha;
                dr["Ticket"] = o.order_id;
                dr["Symbol"] = o.symbol;
                dr["Size"] = o.lotsize;
                dr["Bid"] = o.bid;
                dr["Ask"] = o.ask;
                dr["Open"] = o.openprice;
                dr["Spread"] = o.spread;
                dr["Slippage"] = o.slippage;
                // An order_type of 1 shows as S and any other value as B; likewise, an
                // is_market_order of 1 shows Pend.Or. as N and any other value as Y.
                dr["Type"] = "B";
                if (o.order_type == 1) dr["Type"] = "S";
                dr["Magic"] = o.magicnumber;
                dr["Pend.Or."] = "Y";
                if (o.is_market_order == 1) dr["Pend.Or."] = "N";
            }



            dt = m_dataset.Tables["spread_slippage_by_account_and_userID"];
            if (dt == null)
            {
                m_dataset.Tables.Add(new DataTable("spread_slippage_by_account_and_userID"));
                dt = m_dataset.Tables["spread_slippage_by_account_and_userID"];
                dt.Columns.Add("Account", typeof(int));
                dt.Columns.Add("User ID", typeof(int));
                dt.Columns.Add("Num.Trades", typeof(int));
                dt.Columns.Add("Pend.Or.", typeof(string));
                dt.Columns.Add("Avg.Spread", typeof(double));
                dt.Columns.Add("Avg.Slippage", typeof(double));
            }
            
            // Each tuple holds (account, user, market-order flag, trade count, spread total,
            // slippage total); later the last two places are overwritten with averages. Tuples are
            // immutable, so every update replaces the list entry.
            var list_accounts_userID = new List<Tuple<int, int,int, int, double, double>>();
            for(var i = 0; i<m_aOrders.Count; i++)
            {
                // This first pass creates one zeroed entry per distinct key, in order of first
                // appearance.
                if (list_accounts_userID.Any(m => (m.Item1 == m_aOrders[i].account_id) && (m.Item2 == m_aOrders[i].user_id)
                && (m.Item3 == m_aOrders[i].is_market_order))) continue;
                var t = Tuple.Create(m_aOrders[i].account_id, m_aOrders[i].user_id, m_aOrders[i].is_market_order, 0, 0.0, 0.0);
                list_accounts_userID.Add(t);
            }
            for(var i = 0; i<m_aOrders.Count; i++)
            {
                // FindIndex always finds a match here, because the first pass added every order's
                // key.
                int pos = list_accounts_userID.FindIndex(m => (m.Item1 == m_aOrders[i].account_id) && 
                    (m.Item2 == m_aOrders[i].user_id) && (m.Item3 == m_aOrders[i].is_market_order));
                list_accounts_userID[pos] = Tuple.Create(list_accounts_userID[pos].Item1, list_accounts_userID[pos].Item2, 
                    list_accounts_userID[pos].Item3,list_accounts_userID[pos].Item4 + 1, 
                    list_accounts_userID[pos].Item5 + m_aOrders[i].spread, list_accounts_userID[pos].Item6+m_aOrders[i].slippage);
            }
            // Turns totals into means. The count is at least 1, because each entry came from an
            // order; for example, spreads of 2.0 and 3.0 under one key give a count of 2, a total
            // of 5.0 and an average of 2.5.
            for(var i = 0; i<list_accounts_userID.Count; i++)
            {
                int count = list_accounts_userID[i].Item4;
                list_accounts_userID[i] = Tuple.Create(list_accounts_userID[i].Item1, list_accounts_userID[i].Item2, 
                    list_accounts_userID[i].Item3,count,
                    list_accounts_userID[i].Item5 / count, list_accounts_userID[i].Item6 / count);
            }
            for (var i = 0; i < list_accounts_userID.Count; i++)
            {
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                dr["Account"] = list_accounts_userID[i].Item1;
                dr["User ID"] = list_accounts_userID[i].Item2;
                dr["Num.Trades"] = list_accounts_userID[i].Item4;
                dr["Pend.Or."] = "Y";
                if (list_accounts_userID[i].Item3 == 1) dr["Pend.Or."] = "N";
                // Rounds to one decimal through decimal.Round, which uses banker's rounding by
                // default: 2.25 becomes 2.2 and 2.35 becomes 2.4. The result is stored in a double
                // column.
                dr["Avg.Spread"] = decimal.Round((decimal)list_accounts_userID[i].Item5, 1);
                dr["Avg.Slippage"] = decimal.Round((decimal)list_accounts_userID[i].Item6, 1);
            }

            dt = m_dataset.Tables["spread_slippage_by_symbol_and_userID"];
            if (dt == null)
            {
                m_dataset.Tables.Add(new DataTable("spread_slippage_by_symbol_and_userID"));
                dt = m_dataset.Tables["spread_slippage_by_symbol_and_userID"];
                dt.Columns.Add("Symbol", typeof(string));
                dt.Columns.Add("User ID", typeof(int));
                dt.Columns.Add("Num.Trades", typeof(int));
                dt.Columns.Add("Pend.Or.", typeof(string));
                dt.Columns.Add("Avg.Spread", typeof(double));
                dt.Columns.Add("Avg.Slippage", typeof(double));
            }

            // Uses the same three-pass grouping as above, keyed by symbol, user and market-order
            // flag instead of account. Symbols compare as exact strings, so symbols that differ
            // only in spacing form separate groups.
            var list_symbols_userID = new List<Tuple<string, int, int, int, double, double>>();
            for (var i = 0; i < m_aOrders.Count; i++)
            {
                if (list_symbols_userID.Any(m => (m.Item1 == m_aOrders[i].symbol) && (m.Item2 == m_aOrders[i].user_id)
                && (m.Item3 == m_aOrders[i].is_market_order))) continue;
                var t = Tuple.Create(m_aOrders[i].symbol, m_aOrders[i].user_id, m_aOrders[i].is_market_order, 0, 0.0, 0.0);
                list_symbols_userID.Add(t);
            }
            for (var i = 0; i < m_aOrders.Count; i++)
            {
                int pos = list_symbols_userID.FindIndex(m => (m.Item1 == m_aOrders[i].symbol) &&
                    (m.Item2 == m_aOrders[i].user_id) && (m.Item3 == m_aOrders[i].is_market_order));
                list_symbols_userID[pos] = Tuple.Create(list_symbols_userID[pos].Item1, list_symbols_userID[pos].Item2,
                    list_symbols_userID[pos].Item3, list_symbols_userID[pos].Item4 + 1,
                    list_symbols_userID[pos].Item5 + m_aOrders[i].spread, list_symbols_userID[pos].Item6 + m_aOrders[i].slippage);
            }
            for (var i = 0; i < list_symbols_userID.Count; i++)
            {
                int count = list_symbols_userID[i].Item4;
                list_symbols_userID[i] = Tuple.Create(list_symbols_userID[i].Item1, list_symbols_userID[i].Item2,
                    list_symbols_userID[i].Item3, count,
                    list_symbols_userID[i].Item5 / count, list_symbols_userID[i].Item6 / count);
            }
            for (var i = 0; i < list_symbols_userID.Count; i++)
            {
                DataRow dr = dt.NewRow();
                dt.Rows.Add(dr);
                dr["Symbol"] = list_symbols_userID[i].Item1;
                dr["User ID"] = list_symbols_userID[i].Item2;
                dr["Num.Trades"] = list_symbols_userID[i].Item4;
                dr["Pend.Or."] = "Y";
                if (list_symbols_userID[i].Item3 == 1) dr["Pend.Or."] = "N";
                dr["Avg.Spread"] = decimal.Round((decimal)list_symbols_userID[i].Item5, 1);
                dr["Avg.Slippage"] = decimal.Round((decimal)list_symbols_userID[i].Item6, 1);
            }


            return true;
        }
    }


}
