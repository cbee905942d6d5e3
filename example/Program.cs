/*
 * Runs the terminal lifecycle once against an in-memory server instead of the network, through a
 * singleton SqbClient resolved from dependency injection. Each step needs the one before:
 * activation yields the terminal sn and key, check-in replaces that key, and the pay URL is signed
 * with the new key. Opening the URL is what records the order that the query then finds. The last
 * check-in reuses the replaced key to show it being refused.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Moonlit.Sqb.Stubs;
using Moonlit.Utility;

namespace Moonlit.Sqb.Example
{
    public static class Program
    {
        public static async Task Main()
        {
            var server = new SqbServerStub("vendor-sn", "vendor-key", "activation-code");
            var services = new ServiceCollection();
            services.AddLogging(builder => builder.AddConsole().SetMinimumLevel(LogLevel.Debug));
            // Every factory-built HttpClient gets the same stub instance, so SqbClient and the
            // client made below share its terminals and orders.
            services.ConfigureHttpClientDefaults(builder => builder.ConfigurePrimaryHttpMessageHandler(() => server));
            services.AddSingleton<SqbClient>();
            using var provider = services.BuildServiceProvider();
            var client = provider.GetRequiredService<SqbClient>();

            var terminal = await client.Activate("activation-code", "app-1", "device-1", "vendor-sn", "vendor-key");
            Console.WriteLine($"activate: terminal {terminal.TerminalSn} key {terminal.TerminalKey} of {terminal.MerchantName} ({terminal.MerchantSn}), {terminal.StoreName} ({terminal.StoreSn})");

            var checkIn = await client.CheckIn(terminal.TerminalSn, terminal.TerminalKey, "device-1");
            Console.WriteLine($"check in: terminal {checkIn.TerminalSn} new key {checkIn.TerminalKey}");

            var url = client.GetPayUrl("order-1", 12.34m, "月光咖啡", "openid-1", "https://example.com/paid", checkIn.TerminalSn, checkIn.TerminalKey);
            var page = await provider.GetRequiredService<IHttpClientFactory>().CreateClient().GetAsync(url);
            Console.WriteLine($"pay url: {url} opened: {(int)page.StatusCode}");

            var query = await client.QueryClientSn(checkIn.TerminalSn, checkIn.TerminalKey, "order-1");
            Console.WriteLine($"query: {query.ResultCode} order {query.Data.Sn} client_sn {query.Data.ClientSn} {query.Data.OrderStatus} {query.Data.TotalAmount} cents");

            try
            {
                // The stub now holds only the key from the first check-in, so signing with the old
                // key fails with ILLEGAL_SIGN and arrives as MoonlitValidationException.
                await client.CheckIn(terminal.TerminalSn, terminal.TerminalKey, "device-1");
            }
            catch (MoonlitValidationException ex)
            {
                Console.WriteLine($"check in with the old key refused: {ex.Message}");
            }
        }
    }
}
