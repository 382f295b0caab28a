using Xunit;

namespace GroundSchool.Tests.Jobs
{
    public class StartJobsTests
    {
        [Fact]
        public void StartShowsTheMainMenuDemoAndMessages()
        {
            using (var program = new RunningProgram())
            {
                var menu = program.WaitFor("^MenuView <- menuView_Initialize");
                Assert.Contains("\"Action\":0", menu);
                Assert.Contains("TICKER_TEXT=Ground School: Private Pilot", menu);
                Assert.Contains("family=FAA", menu);
                program.WaitFor(@"^\[open\] DemoView 756x550");
                program.WaitFor("^MessageView <- messageView_Initialize.*#d0021b");
            }
        }
    }
}
