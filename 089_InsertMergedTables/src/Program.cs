/*
 * Runs the whole import once and returns 0 on success, or -500 if any exception escapes. A failed
 * connection string build is only printed, so it surfaces later, when a database connection is
 * first opened.
 */
using System;

namespace InsertMergedTables
{
    class Program
    {
        private const int nReturnSuccess0 = 0;
        private const int nReturnErrorMinus500 = -500;

        static int Main(string[] args)
        {
            var ret = 0;

            try
            {
                var tlbMgr = new TableManager(new ConnStringGenerator().GetConnectionString());
                Executor exe = new Executor(tlbMgr);
                exe.InsertMergedTables();
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception: {0}", e.ToString());
                ret = nReturnErrorMinus500;
            }

            return ret;
        }
    }
}
