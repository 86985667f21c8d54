using System;
using System.Collections.Generic;
using BattleServer.Shared.Logic;
using Xunit;

namespace Game.Tests.Plugins
{
	/// <summary>The client reads each server answer through HttpResponse, which parses it with JsonFx.</summary>
	public class ServerAnswerTest
	{
		static HttpResponseHeader Ok()
		{
			return new HttpResponseHeader(new Dictionary<string, string> { { "STATUS", "HTTP/1.1 200 OK" } });
		}

		[Fact]
		public void AnswerBodyGivesTypedMeta()
		{
			var response = new HttpResponse("/user/status", Ok(),
				"{\"meta\":{\"path\":\"/user/status\",\"timestamp\":\"2026-12-13T10:00:00\",\"master_api_version\":3,\"extra\":1," +
				"\"updates\":[{\"path\":\"/user/status\",\"content\":{\"uid\":1,\"tags\":[\"a\",2]}}]},\"status\":{\"uid\":1}}");

			Assert.False(response.isError);
			Assert.Equal(new DateTime(2026, 12, 13, 10, 0, 0), response.meta.timestamp);
			Assert.Equal(3, response.meta.master_api_version);
			Assert.Equal(DateTime.MaxValue, response.meta.expires);
			var content = Assert.IsType<Dictionary<string, object>>(response.meta.updates[0].content);
			Assert.Equal(1, content["uid"]);
			Assert.Equal(new object[] { "a", 2 }, content["tags"]);
		}

		[Fact]
		public void ErrorBodyAndBrokenBodyAreErrors()
		{
			var error = new HttpResponse("/quest/start", Ok(), "{\"error\":{\"title\":\"T\",\"message\":\"M\",\"is_quit\":true}}");
			Assert.True(error.isError);
			Assert.Equal("M", error.phpErrorMessage.message);
			Assert.True(error.phpErrorMessage.is_quit);
			Assert.True(error.phpErrorMessage.is_need_top);

			var broken = new HttpResponse("/quest/start", Ok(), "<html>502</html>");
			Assert.True(broken.isError);
			Assert.Equal(HttpStatusCode.ParserFailed, broken.header.StatusCode);

			var timeout = HttpResponse.Timeout("/quest/start");
			Assert.True(timeout.isError);
			Assert.Equal("Time out error", timeout.meta.message);
		}
	}
}
