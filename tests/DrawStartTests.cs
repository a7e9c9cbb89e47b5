using UnityEngine.StandIn;
using Xunit;

public class DrawStartTests
{
    [Fact]
    public void TheDrawProgramStartsOnThePictureTable()
    {
        using (var s = new Session("draw"))
        {
            string table = s.Show("SelectionTable/Content");
            Assert.Contains("Title text=\"动物 Animal\"", table);
            Assert.Equal(16, System.Text.RegularExpressions.Regex.Matches(table, @"Picture \d+ sprite=picture").Count);
            Assert.Contains("Gallery [button]", table);
            Assert.Contains("Active [button]", table);
            Assert.DoesNotContain("Content", s.Show("LoadingPanel"));
            Assert.Contains("checkActiveStatus(", string.Join("\n", AndroidHost.Calls));
            Assert.Equal(0, Engine.ErrorCount);
        }
    }
}
