using System.Linq;
using Com.Zenvelin.Constant;
using RG.WPF.Chinese.BLL;
using RG.WPF.Chinese.Model;
using Xunit;

namespace Zenvelin.Tests.RGWPF
{
    /// <summary>
    /// The Hanzi card's look-ups against the shipped character database (ChineseCharactersLite.db).
    /// </summary>
    public class HanziDictionaryTests
    {
        [Fact]
        public void CharacterComesWithItsReadingsAndStrokes()
        {
            // Asked right after the first Instance, while the cache is still filling.
            CharacterInfo info = BLLChineseCharacter.Instance.FindInfoByCharacter("中");

            Assert.Equal(new[] { "zhōng", "zhòng" }, info.Pinyins.Select(p => p.Pinyin));
            Assert.Equal(4, info.Strokes.Count);
            Assert.Equal(4, info.Medians.Count);
            Assert.Equal("zhong 1", PinyinInfo.ToPhoneme(info.Pinyins[0].Pinyin));
            Assert.Null(BLLChineseCharacter.Instance.FindInfoByCharacter("我"));
        }

        [Fact]
        public void PhrasesGiveEachWordItsReading()
        {
            var bll = new BLLChinesePhrases("data source=" + Constants.HanziDbFile + ";version=3;");

            var phrases = bll.FindAll("Phrase", new[] { "一口", "人", "一口" });

            Assert.Equal("yì kǒu", Assert.Single(phrases, p => p.Phrase == "一口").Pinyin);
            Assert.Single(phrases);
        }
    }
}
