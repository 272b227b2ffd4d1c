// Stand-in for the RensaRix API (the real GraphQL API can't be had): starts it on the port given, 5080 by default.
using RensaRix.Stubs;

var server = new ApiServer(args.Length > 0 ? int.Parse(args[0]) : 5080);
Console.WriteLine($"RensaRix API stand-in: api_url = {server.GraphQLUrl}  tunnel_check_url = {server.TunnelCheckUrl}");
Thread.Sleep(Timeout.Infinite);
