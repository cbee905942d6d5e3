/*
 * Checks SqbClient against a fresh SqbServerStub per test, since xUnit builds a new instance of
 * the class for each one. The service provider routes every factory-built HttpClient through that
 * stub, so SqbClient and the plain _httpClient see the same terminals and orders. Logging goes to
 * a FakeLogCollector, so tests can also inspect what was logged.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Testing;
using Moonlit.Sqb.Stubs;
using Moonlit.Utility;
using Xunit;

namespace Moonlit.Sqb.Tests
{
    public class SqbClientTests
    {
        /// <summary>
        /// The stub accepts "code-1" only once, so only the first Activate in a test can succeed.
        /// </summary>
        private readonly SqbServerStub _server = new SqbServerStub("vendor-1", "vendor-key", "code-1");
        private readonly SqbClient _client;
        private readonly HttpClient _httpClient;
        private readonly FakeLogCollector _logs;

        public SqbClientTests()
        {
            var services = new ServiceCollection();
            // Debug level keeps even debug entries in the collector, so the key-leak check scans
            // everything logged.
            services.AddLogging(builder => builder.AddFakeLogging().SetMinimumLevel(LogLevel.Debug));
            services.ConfigureHttpClientDefaults(builder => builder.ConfigurePrimaryHttpMessageHandler(() => _server));
            services.AddSingleton<SqbClient>();
            var provider = services.BuildServiceProvider();
            _client = provider.GetRequiredService<SqbClient>();
            _httpClient = provider.GetRequiredService<IHttpClientFactory>().CreateClient();
            _logs = provider.GetRequiredService<FakeLogCollector>();
        }

        private Task<ActiveResult> Activate()
        {
            return _client.Activate("code-1", "app-1", "device-1", "vendor-1", "vendor-key");
        }

        private string PayUrl(ActiveResult terminal)
        {
            // 12.34 yuan must reach the URL as 1234 cents, which the URL test checks.
            return _client.GetPayUrl("order-1", 12.34m, "月光咖啡", "openid-1", "https://example.com/paid", terminal.TerminalSn, terminal.TerminalKey);
        }

        [Fact]
        public async Task ActivateReturnsTerminalAndMerchant()
        {
            var terminal = await Activate();

            Assert.NotEmpty(terminal.TerminalSn);
            Assert.NotEmpty(terminal.TerminalKey);
            Assert.Equal(new[] { "Mvendor-1", "Stub merchant of vendor vendor-1", "Svendor-1", "Stub store of vendor vendor-1" },
                new[] { terminal.MerchantSn, terminal.MerchantName, terminal.StoreSn, terminal.StoreName });
            // The terminal key must not appear in any logged message, at any level the collector
            // keeps.
            Assert.DoesNotContain(_logs.GetSnapshot(), x => x.Message.Contains(terminal.TerminalKey));
        }

        [Fact]
        public async Task CheckInGivesNewKeyAndRefusesTheOld()
        {
            var terminal = await Activate();

            var checkIn = await _client.CheckIn(terminal.TerminalSn, terminal.TerminalKey, "device-1");

            Assert.Equal(terminal.TerminalSn, checkIn.TerminalSn);
            Assert.NotEqual(terminal.TerminalKey, checkIn.TerminalKey);
            // After check-in the stub keeps only the new key, so a request signed with the old one
            // fails the sign check.
            await Assert.ThrowsAsync<MoonlitValidationException>(() => _client.CheckIn(terminal.TerminalSn, terminal.TerminalKey, "device-1"));
        }

        [Fact]
        public async Task PayUrlIsSignedWithAmountInCents()
        {
            var url = PayUrl(await Activate());

            // The trailing "&" makes sure the value is exactly 1234 (12.34 × 100) and is followed
            // by another parameter.
            Assert.Contains("total_amount=1234&", url);
            // The stub answers OK only for a known terminal_sn and a sign that matches its MD5
            // over the sorted parameters and the terminal key.
            Assert.Equal(HttpStatusCode.OK, (await _httpClient.GetAsync(url)).StatusCode);
        }

        [Fact]
        public async Task QueryFindsOpenedOrderOnly()
        {
            var terminal = await Activate();
            // Opening the URL is what stores order-1 in the stub; order-2 is never opened, so its
            // query gets FAIL.
            await _httpClient.GetAsync(PayUrl(terminal));

            var found = await _client.QueryClientSn(terminal.TerminalSn, terminal.TerminalKey, "order-1");
            var missing = await _client.QueryClientSn(terminal.TerminalSn, terminal.TerminalKey, "order-2");

            Assert.Equal("SUCCESS", found.ResultCode);
            Assert.Equal("order-1", found.Data.ClientSn);
            Assert.Equal(1234, found.Data.TotalAmount);
            Assert.Equal("FAIL", missing.ResultCode);
        }

        [Fact]
        public async Task ServerErrorReachesCallerAsValidationException()
        {
            await Activate();

            // The first Activate already used up "code-1", so the stub answers ILLEGAL_CODE.
            var validation = await Assert.ThrowsAsync<MoonlitValidationException>(Activate);

            // The message is error_code and error_message joined by a colon.
            Assert.Equal("ILLEGAL_CODE:activation code unknown or used", validation.Message);
        }
    }
}
