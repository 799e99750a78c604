using MiroLix.IO.Convertion;
using Xunit;

namespace MiroLix.Tests
{
    public class WordsTests
    {
        [Fact]
        public void ClassifiesKanaAndKanji()
        {
            Assert.True(Words.IsHiragana('あ'));
            Assert.False(Words.IsHiragana('ア'));
            Assert.True(Words.IsFullwidthKatakana('ア') && Words.IsKatakana('ア'));
            Assert.True(Words.IsHalfwidthKatakana('ｱ') && Words.IsKatakana('ｱ'));
            Assert.False(Words.IsHalfwidthKatakana('ア'));
            Assert.True(Words.IsKanji('漢'));
            Assert.False(Words.IsKanji('A'));
            // 𠀋 (U+2000B, Extension B) needs the string overload; a lone high surrogate at the end is not kanji.
            Assert.True(Words.IsKanji("a𠀋", 1));
            Assert.False(Words.IsKanji("a\uD840", 1));
        }
    }
}
