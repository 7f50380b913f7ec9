using System;
using MelraBex;
using Xunit;

namespace MelraBex.Tests
{
    // validation and text
    public class TextTests
    {
        [Fact]
        public void LevenshteinPercent()
        {
            LevenshteinDistance distance = new LevenshteinDistance();
            Assert.Equal(58, distance.LevenshteinDistancePercent("kitten", "sitting"));
            Assert.Equal(100, distance.LevenshteinDistancePercent("MelraBex", "MelraBex"));
        }

        // the letter-pair coefficient; words without a letter pair are the same or not
        [Fact]
        public void LetterPairSimilarity()
        {
            SimilarityTool tool = new SimilarityTool();
            Assert.Equal(0.8, tool.CompareStrings("Healed", "sealed"));
            Assert.Equal(1, tool.CompareStrings("a", "A"));
            Assert.Equal(0, tool.CompareStrings("a", "b"));
        }

        [Fact]
        public void KeywordListIsSortedWithoutDuplicates()
        {
            Assert.Equal("history,novel", new KeywordList("novel, history,novel").ToString());
        }

        // WebPageLib's text helpers: a keyword that ends the text is counted and found, a part running past the end starts
        // at its index, and a day past the end of its month gives the default date; an expression keeps its parenthesis
        // and a script name with its delimiter next is empty
        [Fact]
        public void PageTextHelpersReachTheEndOfTextAndMonth()
        {
            Assert.Equal(2, WebPageLib.AnalysisMessage("A novel, then history", new[] { "novel", "history" }));
            int index;
            Assert.Equal(6, WebPageLib.ScanWordList("A new novel", new[] { "history", "novel" }, out index));
            Assert.Equal(1, index);
            Assert.Equal("(a+b)*2", new WebPageLib().RemoveNonExpressionChar(" (a+b)*2 "));
            ScriptText line = new ScriptText("=5; b");
            Assert.Equal("", line.GetSubString("; ="));
            Assert.True(line.IsFunc("="));
            Assert.Equal("brary", WebPageLib.GetSubstring("library", 2, 10));
            Assert.Equal(new DateTime(1990, 1, 1), WebPageLib.GetDateTimeFromString("4/31/2020"));
            Assert.Equal(new DateTime(2020, 4, 30), WebPageLib.GetDateTimeFromString("4/30/2020"));
        }

        [Fact]
        public void ChineseIDCardCheckDigit()
        {
            ChineseIDCard card = new ChineseIDCard("11010519491231002x");
            Assert.True(card.IsValid);
            Assert.Equal(new DateTime(1949, 12, 31), card.BirthDate);
            Assert.Equal("女", card.GenderDesc);
            Assert.False(new ChineseIDCard("110105194912310021").IsValid);
            Assert.Equal("11010519491231002X", new ChineseIDCard("110105491231002").To18DigsID());
        }
    }
}
