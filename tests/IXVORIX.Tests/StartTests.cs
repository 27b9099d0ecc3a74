using Xunit;

namespace IXVORIX.Tests
{
    public class StartTests
    {
        [Fact]
        public void S1_Start_HandshakesAndOpensTheTabbedMenu()
        {
            AppSession.Run(s =>
            {
                Assert.Contains("tabs: [主選單] 工具 消息 會員", s.Screen);
                Assert.Contains("WELCOME10", s.Screen);
            });
        }
    }
}
