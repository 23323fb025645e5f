using FennoLix.CA;
using FennoLix.Interface;
using System;
using System.Data;

namespace Example
{
    /// <summary>
    /// Signs in with the USB key, then prints the token's user and the first page of sections.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Exit code 0 after the listing, 1 when the USB key or the sign-in fails.
        /// </summary>
        static int Main(string[] args)
        {
            string source = SysInterface.getsign();
            string signed = "";
            string err = "";
            CaInfo info = new CaInfo();
            // The same source text goes to login along with its signature.
            if (!CFCA.SignText(source, ref signed, ref err, ref info))
            {
                Console.WriteLine("USB key: " + err);
                return 1;
            }
            // A null token is taken as a refused sign-in.
            string token = SysInterface.login(signed, source);
            if (token == null)
            {
                Console.WriteLine("Sign-in refused.");
                return 1;
            }
            Console.WriteLine("Signed in with the key of " + info.CaName + " (" + info.CaCode + ")");
            Console.WriteLine("User:");
            foreach (var field in SysInterface.getCurrentUser(token))
            {
                Console.WriteLine("  " + field.Key + ": " + field.Value);
            }
            // Page 1, ten rows per page.
            DataSet sections = BidInterface.getSectionList(token, 1, 10, null, null);
            Console.WriteLine("Sections (" + sections.Tables["total"].Rows[0]["total"] + " in all):");
            foreach (DataRow row in sections.Tables["list"].Rows)
            {
                Console.WriteLine("  " + row["bidSectionCode"] + "  " + row["bidSectionName"]);
            }
            return 0;
        }
    }
}
