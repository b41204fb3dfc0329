// Reads a camera's parameters: dotnet run --project example -- HOST PORT USER PASSWORD
using System;
using System.Security;
using System.Threading;
using Lantedor.DeviceIntegration.Protocol.Common;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Common.Extensions;
using Lantedor.DeviceIntegration.Protocol.Common.Http.OldHttpClient;

if (args.Length != 4)
{
    Console.Error.WriteLine("usage: Example HOST PORT USER PASSWORD");
    return 2;
}

var password = new SecureString();
foreach (char c in args[3])
{
    password.AppendChar(c);
}

var connectionParameters = new ConnectionParameters
{
    HostAddress = args[0],
    CommandPort = ushort.Parse(args[1]),
    Username = args[2],
    Password = password,
    AuthScheme = AuthenticationScheme.Digest,
};

using INetworkClient client = new HttpClientFactory().BuildWithAuthenticationHandler(HttpClientType.Http, connectionParameters, new int[0]);
try
{
    string page = await client.GetAsync(connectionParameters.BuildHttpUri().AbsoluteUri, CancellationToken.None);
    foreach (var (name, value) in AssociativeResponseParser.GetEntries(page))
    {
        Console.WriteLine($"{name} = {value}");
    }
    return 0;
}
catch (NetworkException e)
{
    Console.WriteLine($"The device refused: {e.ExceptionCode}");
    return 1;
}
