/*
 * Runs the draw scene frame by frame from its start, sampling the loading bar's slider on each
 * frame where it exists, then checks the picture table, its buttons and the host's activation
 * check, with no errors logged.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

public class DrawStartTests
{
    [Fact]
    public void TheLoadingBarFillsThenThePictureTableShowsWithTheActiveButton()
    {
        using (var s = new Session("draw", 0))
        {
            var bar = new List<float>();
            for (int i = 0; i < 150; i++)
            {
                s.Player.Run(Engine.DeltaTime);
                var slider = GameObject.Find("LoadingPanel/Content/Slider");
                if (slider != null) bar.Add(slider.GetComponent<UnityEngine.UI.Slider>().value);
            }
            // A value strictly between 0 and 0.5 shows the bar filled in steps rather than
            // jumping; a maximum of at least 0.5 shows how far it got.
            Assert.Contains(bar, v => v > 0 && v < 0.5f);
            Assert.True(bar.Max() >= 0.5f);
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
