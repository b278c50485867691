using Veldador.Modele;
using Xunit;

namespace Game.Tests
{
    /// <summary>ParsedJson reading the server's replies, and a jsonb column read back through Log.Data.</summary>
    public class ParsedJsonTests
    {
        [Theory]
        [InlineData("-0.5", -0.5f)]
        [InlineData("1e-3", 0.001f)]
        [InlineData("-2", -2f)]
        public void ReadsNegativeAndExponentNumbersAsNumbers(string json, float value)
        {
            Assert.Equal(value, new ParsedJson("{\"v\" : " + json + "}")["v"].ToObject(typeof(float)));
        }

        /// <summary>The compact text of a jsonb column keeps nested braces, brackets and commas, so Log.Data parses it back.</summary>
        [Fact]
        public void AJsonbColumnWithNestedValuesReadsBackThroughLogData()
        {
            var row = new ParsedJson("{\"data\" : {\"nodes\" : [\"n1\",\"n2\"],\"stats\" : {\"node\" : 2},\"sequence_id\" : \"s1\"}}");
            var log = (Log)row.ToObject(typeof(Log));
            Assert.Equal("s1", log.Data["sequence_id"].stringValue);
            Assert.Equal("n2", log.Data["nodes.1"].stringValue);
            Assert.Equal(2, log.Data["stats.node"].intValue);
        }
    }
}
