/*
 * Queries BLLECDict against the database at Constants.ECDictDbFile. A whole word's lookup must
 * fill its phonetic, its inflection pairs, example sentences, phrase and synonym, and looking up
 * an inflected form such as "gone" must return null. Prefix suggestions and phrase searches must
 * return the expected entries. Every expected value depends on the contents of that database.
 */
using System.Linq;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using RG.WPF.English.BLL;
using RG.WPF.English.Model;
using Xunit;

namespace Zenvelin.Tests.RGWPF
{
    /// <summary>
    /// The word card's look-ups against the shipped dictionary (ECDict.db).
    /// </summary>
    public class EnglishDictionaryTests
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test builds its own BLLECDict
        /// on this connection string.
        /// </summary>
        private readonly BLLECDict bll = new BLLECDict("data source=" + Constants.ECDictDbFile + ";version=3;");

        [Fact]
        public async Task WordComesWithItsFormsExamplesAndPhrases()
        {
            ECDict go = await bll.FindInfoByWord("go");

            Assert.Equal("ɡəʊ", go.ShowPhonetic);
            // Each Exchange entry is joined as Main:Minor, and the entries must come in this
            // order.
            Assert.Equal(new[] { "第三人称单数:goes", "现在分词:going", "过去式:went", "过去分词:gone" }, go.Exchange.Select(b => b.Main + ":" + b.Minor));
            Assert.Equal("我们回家吧。", go.Sentence[0].Translation);
            Assert.Equal("继续", Assert.Single(go.Phrase).ShowTranslation);
            Assert.Equal(new[] { "leave" }, go.Synonym);
            // A column of plain sentences is read as well.
            Assert.Equal("Apply for the job.", (await bll.FindInfoByWord("apply")).Sentence.Single().Sentence);
            Assert.Null(await bll.FindInfoByWord("gone"));
        }

        [Fact]
        public async Task SuggestionsAndPhrasesMatchTheTypedWord()
        {
            // The suggestions are sorted before comparing, so only their set is checked, not the
            // order in which they come back.
            Assert.Equal(new[] { "apple", "apply" }, bll.FindListLikeWord("app", 0, 10).Select(d => d.Word).OrderBy(w => w));
            Assert.Equal("go", bll.FindListLikeWord("go", 0, 10).First().Word);
            Assert.Equal(new[] { "look after" }, (await bll.FindPhraseLikeWord("look", 0, 20)).Select(d => d.Word));
            // With 1 as the second argument, "after" finds no phrase, even though "look after"
            // contains it.
            Assert.Empty(await bll.FindPhraseLikeWord("after", 1, 20));
        }
    }
}
