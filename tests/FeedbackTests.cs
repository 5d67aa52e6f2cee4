using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace BatterySuite.Tests
{
    public class FeedbackTests
    {
        readonly string programFiles = Run.NewFolder();
        readonly string log;

        public FeedbackTests()
        {
            log = Path.Combine(programFiles, "hpcf.log");
        }

        int Feedback(string args, bool installed = true)
        {
            if (installed)
            {
                string dir = Path.Combine(programFiles, "Velvito-Calmelix", "IXVEVO Customer Feedback");
                Directory.CreateDirectory(dir);
                File.Copy(Path.Combine(Run.BuildDir, "HPCF.exe"), Path.Combine(dir, "HPCF.exe"), true);
            }
            var env = new Dictionary<string, string> { { "ProgramFiles", programFiles }, { "MONO_IOMAP", "all" }, { "HPCF_LOG", log } };
            string output;
            return Run.Program("Feedback.exe", args, env, out output);
        }

        string SentLine()
        {
            for (int i = 0; i < 100 && !File.Exists(log); i++)
                System.Threading.Thread.Sleep(100);
            return File.ReadAllText(log).TrimEnd();
        }

        [Fact]
        public void StartsHpcfWithTheBuiltParameterLine()
        {
            Assert.Equal(0, Feedback("/T 2 /L Viewer /C faq_battery"));
            Assert.Equal("HPCF.exe HPTCE 2 HPSF OS=Microsoft%20Windows%2010%20Pro;Region=NA;Version=0.0.0.0;Locale=en-US;GBU=UN Viewer faq_battery dark", SentLine());
        }

        [Fact]
        public void LaunchPointFirstAndNoContextGiveContextOne()
        {
            Assert.Equal(0, Feedback("-l BatteryCheck -t 1"));
            Assert.EndsWith(" BatteryCheck 1.0 dark", SentLine());
            Assert.StartsWith("HPCF.exe HPTCE 1 HPSF ", SentLine());
        }

        [Fact]
        public void ExitsMinusOneWithoutHpcfAndMinusTwoOnWrongArguments()
        {
            Assert.Equal(255, Feedback("/T 2 /L Viewer", installed: false));
            foreach (string args in new[] { "/T 2", "/T 2 /T 3", "/T 2 /L Viewer /C", "/X 2 /L Viewer" })
                Assert.Equal(254, Feedback(args));
            Assert.False(File.Exists(log));
        }

        [Fact]
        public void LocalesMapToTheirRegionAndCulture()
        {
            Type program = Type.GetType("Feedback.Program, Feedback");
            Assert.True((bool)Run.Static(program, "isLA", "PT-BR"));
            Assert.True((bool)Run.Static(program, "isAP", "ja-jp"));
            Assert.True((bool)Run.Static(program, "isEMEA", "de-ch"));
            Assert.True((bool)Run.Static(program, "isNA", "fr-ca"));
            Assert.False((bool)Run.Static(program, "isNA", "fr-fr"));
            Assert.Equal("zh-TW", Run.Static(program, "getCultName", "zh-tw"));
            Assert.Equal("nb-NO", Run.Static(program, "getCultName", "nn-no"));
            Assert.Equal("en-US", Run.Static(program, "getCultName", "xx-yy"));
        }
    }
}
