/*
 * Puts every command-line argument into a SYTETOR_Manager's m_aFiles and calls m_load once. It
 * then dumps m_dataset: for each table, its name, a header of column names, and one line per row,
 * all tab-joined.
 */
using System;
using System.Data;

namespace BraraDor
{
    /// <summary>
    /// Loads the log files named on the command line and prints each table of the DataSet,
    /// tab-separated.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            SYTETOR_Manager manager = new SYTETOR_Manager();
            for (var i = 0; i < args.Length; i++)
            {
                manager.m_aFiles.Add(args[i]);
            }
            // Runs once, after every path is in m_aFiles, so the dump below sees whatever m_load
            // put into m_dataset.
            manager.m_load();
            for (var i = 0; i < manager.m_dataset.Tables.Count; i++)
            {
                DataTable dt = manager.m_dataset.Tables[i];
                Console.WriteLine(dt.TableName);
                string[] names = new string[dt.Columns.Count];
                for (var c = 0; c < dt.Columns.Count; c++)
                {
                    names[c] = dt.Columns[c].ColumnName;
                }
                Console.WriteLine(string.Join("\t", names));
                for (var r = 0; r < dt.Rows.Count; r++)
                {
                    // string.Join calls each value's own ToString, so dates and doubles follow the
                    // current culture, which is why the start test switches to InvariantCulture
                    // first.
                    Console.WriteLine(string.Join("\t", dt.Rows[r].ItemArray));
                }
            }
        }
    }
}
