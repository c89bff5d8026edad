/*
 * Tests SYTETOR_Manager the way Main drives it: paths go into m_aFiles, m_load fills m_dataset and
 * m_aOrders, and the asserts read the three named tables or the parsed orders. Helpers build a
 * pipe-separated key:value order line, write lines to a temp file and load it, and flatten a row
 * with invariant formatting so that rows compare as text. The start test runs the assembly entry
 * point on orders.log and captures the console, restoring both Console.Out and CurrentCulture in a
 * finally block.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Xunit;

namespace BraraDor
{
    /// <summary>
    /// Runs the start on the example, then the rules of SYTETOR_Manager through m_aFiles and
    /// m_load as Main uses them. One class, so culture and console changes never overlap.
    /// </summary>
    public class SYTETOR_ManagerTests
    {
        /// <summary>
        /// Ticket is account plus user, for example 10 + 2 = 12, while Bid, Ask, Open Price and
        /// Lotsize stay fixed, so only the passed fields differ between lines.
        /// </summary>
        private static string m_line(int account, int user, string symbol, int market, string spread, string slippage)
        {
            return "Account:" + account + "|UserID:" + user + "|Date:2024.03.01 09:30:00|Ticket:" + (account + user)
                + "|Symbol:" + symbol + "|Lotsize:0.10|Bid:1.5|Ask:1.6|Open Price:1.6|Spread:" + spread
                + "|Slippage:" + slippage + "|Order Type:0|Magic Number:5|Is Market Order:" + market;
        }

        /// <summary>
        /// Each call gets a fresh manager with a single temp path, and the file is deleted right
        /// after m_load, so the manager must read it within that call.
        /// </summary>
        private static SYTETOR_Manager m_load(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            SYTETOR_Manager manager = new SYTETOR_Manager();
            manager.m_aFiles.Add(path);
            manager.m_load();
            File.Delete(path);
            return manager;
        }

        private static string m_row(DataTable dt, int r)
        {
            object[] items = dt.Rows[r].ItemArray;
            string[] values = new string[items.Length];
            for (var i = 0; i < items.Length; i++)
            {
                // Invariant conversion prints 1.3 with a dot under any culture and writes a whole
                // double such as 4.0 as 4, which the expected strings rely on.
                values[i] = Convert.ToString(items[i], CultureInfo.InvariantCulture);
            }
            return string.Join("|", values);
        }

        [Fact]
        public void Start_PrintsEveryTableOfTheExample()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
                Console.SetOut(output);
                // EntryPoint is Main; Invoke takes an argument list, so the string[] holding
                // orders.log is wrapped in an object[] as Main's single args parameter.
                typeof(SYTETOR_Manager).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "orders.log" } });
            }
            finally
            {
                Console.SetOut(console);
                CultureInfo.CurrentCulture = culture;
            }
            string text = output.ToString();
            // Console.WriteLine ends lines with Environment.NewLine, so these checks expect it to
            // be a bare \n.
            Assert.Contains("trade_list\n", text);
            // Invariant culture prints the date month first, 03/01/2024, and 2.5 and 0.4 come from
            // the tenfold scaling for XAUUSD-STD on account 344682.
            Assert.Contains("344682\t7\t03/01/2024 09:30:00\t1001\tXAUUSD-STD\t0.1\t2030.5\t2031.3\t2031.3\t2.5\t0.4\tB\tN\t111\n", text);
            Assert.Contains("spread_slippage_by_account_and_userID\n", text);
            // Columns are key, UserID, trade count, flag, mean spread and mean slippage.
            Assert.Contains("512300\t9\t2\tN\t13.2\t2.8\n", text);
            Assert.Contains("spread_slippage_by_symbol_and_userID\n", text);
            Assert.Contains("EURUSD\t7\t1\tY\t1.2\t0\n", text);
        }

        [Fact]
        public void Load_KeepsOnlyLinesWithBothOrderKeys()
        {
            SYTETOR_Manager manager = m_load(
                "Account:1|Ticket:11|Magic Number:5",
                "Account:1|Ticket:12|Is Market Order:1",
                "Account:1|Ticket:13|Magic Number:5|Is Market Order:1");
            DataTable dt = manager.m_dataset.Tables["trade_list"];
            // Only the third line has both Magic Number and Is Market Order, so one row survives,
            // and its Ticket reads back as the int 13.
            Assert.Equal(1, dt.Rows.Count);
            Assert.Equal(13, dt.Rows[0]["Ticket"]);
        }

        [Fact]
        public void Load_ScalesXauusdStdDownTenfoldOnAccount344682Only()
        {
            SYTETOR_Manager manager = m_load(
                m_line(344682, 1, "XAUUSD-STD", 1, "25", "4"),
                m_line(100, 1, "XAUUSD-STD", 1, "25", "4"));
            DataTable dt = manager.m_dataset.Tables["trade_list"];
            // For 344682, 25 / 10 = 2.5 and 4 / 10 = 0.4, while account 100 with the same symbol
            // keeps 25.0 and 4.0; rows follow line order.
            Assert.Equal(2.5, dt.Rows[0]["Spread"]);
            Assert.Equal(0.4, dt.Rows[0]["Slippage"]);
            Assert.Equal(25.0, dt.Rows[1]["Spread"]);
            Assert.Equal(4.0, dt.Rows[1]["Slippage"]);
        }

        [Fact]
        public void Load_AveragesByAccountOrSymbolUserAndMarketFlagInOrderOfFirstAppearance()
        {
            SYTETOR_Manager manager = m_load(
                m_line(10, 1, "EURUSD", 1, "1.0", "0.1"),
                m_line(10, 2, "EURUSD", 1, "4.0", "0.5"),
                m_line(10, 1, "EURUSD", 0, "3.0", "0.0"),
                m_line(20, 1, "EURUSD", 1, "2.0", "0.3"),
                m_line(10, 1, "GBPUSD", 1, "1.5", "0.2"),
                m_line(10, 1, "GBPUSD", 1, "1.5", "0.4"));
            DataTable dt = manager.m_dataset.Tables["spread_slippage_by_account_and_userID"];
            Assert.Equal(4, dt.Rows.Count);
            // 4.0 / 3 and 0.7 / 3, rounded to one decimal.
            Assert.Equal("10|1|3|N|1.3|0.2", m_row(dt, 0));
            Assert.Equal("10|2|1|N|4|0.5", m_row(dt, 1));
            // The flag reads Y for a line written with Is Market Order:0 and N for 1, and this
            // group comes third because its first line is the third.
            Assert.Equal("10|1|1|Y|3|0", m_row(dt, 2));
            Assert.Equal("20|1|1|N|2|0.3", m_row(dt, 3));
            dt = manager.m_dataset.Tables["spread_slippage_by_symbol_and_userID"];
            Assert.Equal(4, dt.Rows.Count);
            // EURUSD, user 1, flag N takes lines one and four: (1.0 + 2.0) / 2 = 1.5 and (0.1 +
            // 0.3) / 2 = 0.2; GBPUSD gives (0.2 + 0.4) / 2 = 0.3.
            Assert.Equal("EURUSD|1|2|N|1.5|0.2", m_row(dt, 0));
            Assert.Equal("EURUSD|2|1|N|4|0.5", m_row(dt, 1));
            Assert.Equal("EURUSD|1|1|Y|3|0", m_row(dt, 2));
            Assert.Equal("GBPUSD|1|2|N|1.5|0.3", m_row(dt, 3));
        }

        [Fact]
        public void Load_AfterCleanDoesNotDoubleTheOrders()
        {
            SYTETOR_Manager manager = new SYTETOR_Manager();
            manager.m_aFiles.Add("orders.log");
            manager.m_load();
            manager.m_clean();
            manager.m_aFiles.Add("orders.log");
            manager.m_load();
            // With m_clean between the loads, the counts match a single load: 5 orders, 5 rows,
            // and 2 trades in the first account group.
            Assert.Equal(5, manager.m_aOrders.Count);
            Assert.Equal(5, manager.m_dataset.Tables["trade_list"].Rows.Count);
            Assert.Equal(2, manager.m_dataset.Tables["spread_slippage_by_account_and_userID"].Rows[0]["Num.Trades"]);
        }

        [Fact]
        public void Load_ReadsDecimalsTheSameUnderDotAndCommaCultures()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            string line = "Lotsize:0.20|Bid:2080.15|Spread:0.8|Magic Number:5|Is Market Order:1";
            string[] names = { "en-US", "es-ES" };
            try
            {
                for (var i = 0; i < names.Length; i++)
                {
                    // es-ES writes decimals with a comma, yet the asserts require 0.20, 2080.15
                    // and 0.8 to read the same as under en-US.
                    CultureInfo.CurrentCulture = new CultureInfo(names[i]);
                    SYTETOR_Order o = m_load(line).m_aOrders[0];
                    Assert.Equal(0.2, o.lotsize);
                    Assert.Equal(2080.15, o.bid);
                    Assert.Equal(0.8, o.spread);
                }
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
