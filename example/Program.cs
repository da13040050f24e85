// The library's caller: token, decode and log, through the real classes.
using GALBENO.API.Identity.Client.NetCore;
using GALBENO.API.Subscriptions.Client.NetCore;
using GALBENO.Signup.Core.Domain;
using GALBENO.Signup.Core.Repositories;
using GALBENO.Signup.Core.Services;
using Microsoft.Extensions.Options;
using System;
using System.Reflection;

// The relative paths are format templates with positional placeholders; the token tests expect the
// four-placeholder one when a user type is given and the two-placeholder one when it is empty.
var subscriptionSettings = new SubscriptionProxySettings()
{
    BaseUrl = "http://localhost:5000",
    RelativeGroupInfoServiceApi = "/api/groupinfo/{0}/{1}",
    RelativeGroupInfoServiceWithUserApi = "/api/groupinfo/{0}/{1}/{2}/{3}"
};
var tokenService = new DefaultTokenService(Options.Create(new IdentityProxySettings()), Options.Create(subscriptionSettings));

// With no arguments the switch sees an empty string, which matches no case and falls to the usage
// with exit code 2.
switch (args.Length > 0 ? args[0] : string.Empty)
{
    // Each when guard needs the exact argument count, so 'token 1 2 member 3', one value short,
    // prints the usage.
    case "token" when args.Length == 6:
        // int.Parse throws on a non-numeric group, national or admin ID, and nothing here catches
        // it.
        var response = await tokenService.GetSignupToken(new SignupTokenCreateRq()
        {
            GroupId = int.Parse(args[1]),
            NationalId = int.Parse(args[2]),
            UserType = args[3],
            UserId = args[4],
            AdminId = int.Parse(args[5])
        });
        Console.WriteLine(response.Data.Token.Value);
        Console.WriteLine($"expires {DateTimeOffset.FromUnixTimeSeconds(response.Data.Token.Expires):u}");
        break;
    case "decode" when args.Length == 2:
        JwtToken jwt = tokenService.DecodeJwtToken(args[1]);
        // DecodeJwtToken gives null rather than throwing for input that is not a JWT, as the token
        // tests check with "not.a-jwt".
        if (jwt == null)
        {
            Console.WriteLine("not a JWT");
            break;
        }
        Console.WriteLine($"alg {jwt.Alg}\nexpires {jwt.Expires:u}\nsignature {jwt.Signature}");
        foreach (var claim in jwt.Claims)
        {
            Console.WriteLine($"{claim.Key} = {claim.Value}");
        }
        break;
    // Only a third argument of exactly ERROR attaches an exception, whose message is the comment;
    // the log tests expect that to log at Error level, and otherwise at Info with the comment as
    // description.
    case "log" when args.Length == 2 || args.Length == 3:
        var logService = new DefaultLogService(new RuntimeErrorRepository(Options.Create(new DataConnectionSettings()
        {
            DbProfile = Environment.GetEnvironmentVariable("SIGNUP_DBPROFILE")
        })));
        int rows = await logService.Log(new LogRequest()
        {
            Comment = args[1],
            Exception = args.Length == 3 && args[2] == "ERROR" ? new Exception(args[1]) : null,
            Path = "/example/log",
            UserID = 1,
            Method = (MethodInfo)MethodBase.GetCurrentMethod()
        });
        Console.WriteLine(rows);
        break;
    default:
        Console.WriteLine("usage: token GROUPID NATIONALID USERTYPE USERID ADMINID | decode JWT | log COMMENT [ERROR]");
        // Exit code 2 marks wrong usage; every handled command, even one that printed "not a JWT",
        // reaches return 0.
        return 2;
}
return 0;
