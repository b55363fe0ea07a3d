/*
 * Stand-in for the Supabase backend (a sign-in and billing service, not rebuilt here): starts
 * SupabaseStubServer on the URL given as the first argument and serves until the process ends.
 * Usage: SupabaseStub [http://127.0.0.1:54321/] [--autoconfirm]
 */
using System;
using System.Linq;
using System.Threading;

namespace SupabaseStub
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefix = args.FirstOrDefault(a => !a.StartsWith("--")) ?? "http://127.0.0.1:54321/";
            var server = new SupabaseStubServer(prefix, args.Contains("--autoconfirm"));
            server.Start();
            Console.WriteLine("Supabase stand-in listening on " + prefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
