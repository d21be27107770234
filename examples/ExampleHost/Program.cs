// Example host: does the part of the program that loads an AccountInterface plug-in, and no more.
//   dotnet run --project examples/ExampleHost -- <plug-in> <user> <password> [company] [account] [server]
// <server> is the address of the service (the stub server's, e.g. http://127.0.0.1:5080) for the
// plug-ins that go online. It runs the plug-in's calls in the host's order and prints each result.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using DataDll.DataPack;
using DataUtils;
using ExportAccountBase;
using Newtonsoft.Json;

namespace ExampleHost
{
    static class Program
    {
        /// <summary>The plug-in's local store; none for the plug-ins that keep no store.</summary>
        static SQLiteHelper store;

        static AccountInterface Create(string name, string server)
        {
            switch (name)
            {
                case "AccountBRAMEREX": return new ExportAccountBRAMEREX.AccountBRAMEREX();
                case "ExportAccountYQDZ": ExportAccountYQDZ.ExportAccountYQDZHttp.BaseUrl = server + "/yqdz"; return new ExportAccountYQDZ.ExportAccountYQDZ();
                case "ZWY_V6_0_Class": ExportAccountSaaS.AccountZWY_V6_0.ZWY_V6_0_Http.BaseUrl = server + "/zwy"; return new ExportAccountSaaS.AccountZWY_V6_0.ZWY_V6_0_Class();
                case "JDJDY_Class": ExportAccountSaaS.AccountJDJDY.JDJDY_Http.BaseUrl = server + "/jdjdy"; return new ExportAccountSaaS.AccountJDJDY.JDJDY_Class();
                default: throw new ArgumentException("unknown plug-in " + name);
            }
        }

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: ExampleHost <plug-in> <user> <password> [company] [account] [server]");
                return 2;
            }
            AccountInterface plugin = Create(args[0], args.Length > 5 ? args[5] : "http://127.0.0.1:5080");
            if (args[0] != "ExportAccountYQDZ") store = new SaasSaveDB(args[0]).sqliteHelper;
            string errMsg;
            string captcha = "";
            if (plugin.IsNeedCaptcha)
            {
                string image;
                if (!Step("GetCaptcha", plugin.GetCaptcha(out errMsg, out image), errMsg, null)) return 1;
                string file = Path.GetFullPath("captcha.png");
                File.WriteAllBytes(file, Convert.FromBase64String(image));
                Console.Write("captcha saved to " + file + ", type its code: ");
                captcha = (Console.ReadLine() ?? "").Trim();
            }
            if (!Step("Login", plugin.Login(out errMsg, args[1], args[2], captcha), errMsg, null)) return 1;
            Dictionary<string, string> companies;
            if (!Step("GetCompanyList", plugin.GetCompanyList(out errMsg, out companies), errMsg, companies)) return 1;
            string company = args.Length > 3 && args[3] != "" ? args[3] : First(companies, "GetCompanyList");
            Dictionary<string, string> accounts;
            if (!Step("GetCompanyAccountList", plugin.GetCompanyAccountList(out errMsg, out accounts, company), errMsg, accounts)) return 1;
            string account = args.Length > 4 && args[4] != "" ? args[4] : First(accounts, "GetCompanyAccountList");
            Console.WriteLine("company " + company + ", account " + account);
            List<AccountSet> accountSet;
            if (!Step("GetAccountSet", plugin.GetAccountSet(out errMsg, out accountSet, company, account), errMsg, accountSet)) return 1;
            List<AssistantType> assistantType;
            if (!Step("GetAssistantType", plugin.GetAssistantType(out errMsg, out assistantType, company, account), errMsg, assistantType)) return 1;
            List<Title> title;
            if (!Step("GetTitle", plugin.GetTitle(out errMsg, out title, company, account), errMsg, title)) return 1;
            List<Assistant> assistant;
            if (!Step("GetAssistant", plugin.GetAssistant(out errMsg, out assistant, company, account), errMsg, assistant)) return 1;
            List<TitleBalance> titleBalance;
            if (!Step("GetTitleBalance", plugin.GetTitleBalance(out errMsg, out titleBalance, company, account), errMsg, titleBalance)) return 1;
            List<AssistantBalance> assistantBalance;
            if (!Step("GetAssistantBalance", plugin.GetAssistantBalance(out errMsg, out assistantBalance, company, account), errMsg, assistantBalance)) return 1;
            List<Docs> docs;
            if (!Step("GetDocs", plugin.GetDocs(out errMsg, out docs, company, account), errMsg, docs)) return 1;
            return 0;
        }

        /// <summary>
        /// The first key returned, or, for plug-ins that return their list in their store only, the
        /// first column of the table's first row.
        /// </summary>
        static string First(Dictionary<string, string> d, string table)
        {
            foreach (string key in d.Keys) return key;
            string msg;
            DataTable rows = store == null ? null : store.ExecuteQuery(CommandType.Text, "select * from \"" + table + "\" limit 1", out msg);
            return rows != null && rows.Rows.Count > 0 ? rows.Rows[0][0].ToString() : "";
        }

        /// <summary>
        /// Prints a step's result, its message, what it returned and the rows of every table in
        /// the plug-in's local store; false ends the run.
        /// </summary>
        static bool Step(string name, bool ok, string errMsg, object returned)
        {
            Console.WriteLine("== " + name + ": " + ok + (string.IsNullOrEmpty(errMsg) ? "" : ", errMsg: " + errMsg));
            if (returned != null && !(returned is ICollection && ((ICollection)returned).Count == 0))
            {
                Console.WriteLine(JsonConvert.SerializeObject(returned));
            }
            if (store != null)
            {
                string msg;
                DataTable tables = store.ExecuteQuery(CommandType.Text, "select name from sqlite_master where type='table' order by name", out msg);
                foreach (DataRow t in tables == null ? new DataRow[0] : tables.Select())
                {
                    DataTable rows = store.ExecuteQuery(CommandType.Text, "select * from \"" + t["name"] + "\"", out msg);
                    Console.WriteLine("  table " + t["name"] + ": " + JsonConvert.SerializeObject(rows));
                }
            }
            return ok;
        }
    }
}
