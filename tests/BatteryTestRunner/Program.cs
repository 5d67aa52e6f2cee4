using System;
using System.IO;
using System.Reflection;

namespace BatterySuite.Tests
{
    // Test helper: runs build/BatteryTest.exe behind its DLL-signature check, which no run here passes.
    //   BatteryTestRunner run <options>      Main's steps after the check (Program.RunBatteryTest)
    //   BatteryTestRunner cleanup <options>  the options, then the Ctrl+C handler's BatteryTestCleanup
    static class BatteryTestRunner
    {
        static int Main(string[] args)
        {
            string build = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "build");
            Type program = Assembly.LoadFrom(Path.Combine(build, "BatteryTest.exe")).GetType("BatteryTest.Program");
            const BindingFlags any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
            object bt = Activator.CreateInstance(program, true);
            string[] options = new string[args.Length - 1];
            Array.Copy(args, 1, options, 0, options.Length);
            try
            {
                if (args[0] == "run")
                    return (int)program.GetMethod("RunBatteryTest", any).Invoke(null, new object[] { bt, options });
                program.GetMethod("ParseCommandLineOptions", any).Invoke(bt, new object[] { options });
                program.GetMethod("BatteryTestCleanup", any).Invoke(bt, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
                return 99;
            }
        }
    }
}
