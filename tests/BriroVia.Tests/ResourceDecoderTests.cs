using System.Collections.Generic;
using System.Text.RegularExpressions;
using Resources;
using Xunit;

namespace BriroVia.Tests
{
	public class ResourceDecoderTests
	{
		[Fact]
		public void ReturnsAStoredString()
		{
			Assert.Equal("IsFirstTimeToHouse", ResourceDecoder.ReadResourceString(5138));
		}

		[Fact]
		public void FailsWithTheIdForAnUnknownOne()
		{
			KeyNotFoundException e = Assert.Throws<KeyNotFoundException>(() => ResourceDecoder.ReadResourceString(1));
			Assert.Matches(new Regex(@"\b1\b"), e.Message);
		}
	}
}
