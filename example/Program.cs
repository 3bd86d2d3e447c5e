// The library's one short example: one command for each of its jobs.
using System;
using System.Threading.Tasks;
using LicenseManagerForRvt.Helpers;

namespace LicenseManagerForRvt.Example
{
    /// <summary>
    /// Dispatches on the first argument. With no arguments the switch sees an empty string and
    /// falls to the usage text with exit code 1, and every command that completes returns 0.
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "activate":
                    // Activate takes the licence key first, then the instance name.
                    PrintLicense(await new LicenseApiService().ActivateLicenseAsync(args[1], args[2]));
                    break;
                case "retrieve":
                    PrintLicense(await new LicenseApiService().RetrieveLicenseAsync(args[1]));
                    break;
                case "trial":
                    var (generated, key) = await new LicenseApiService().GenerateTrialAsync();
                    // The key is printed only when the flag says a trial was generated.
                    Console.WriteLine(generated ? $"Trial key: {key}" : "No trial key was generated.");
                    break;
                case "ping":
                    var (pinged, message, body) = await new LicenseApiService().PingAsync(args[1]);
                    Console.WriteLine($"Ping succeeded: {pinged}");
                    Console.WriteLine(message);
                    // The raw body goes through FormatJson, so JSON is printed indented and other
                    // text is printed unchanged.
                    Console.WriteLine(BaseInfo.FormatJson(body));
                    break;
                case "encrypt":
                    EncryptHelper.EncryptFileToFile(args[1], args[2]);
                    Console.WriteLine($"Wrote {args[2]}");
                    break;
                case "decrypt":
                    EncryptHelper.DecryptFile(args[1], args[2]);
                    Console.WriteLine($"Wrote {args[2]}");
                    break;
                case "encrypt-string":
                    // Prints the envelope JSON; saved to a file, it can be read back by
                    // decrypt-to-string.
                    Console.WriteLine(EncryptHelper.EncryptString(args[1]));
                    break;
                case "decrypt-to-string":
                    Console.WriteLine(EncryptHelper.DecryptFileToString(args[1]));
                    break;
                default:
                    Console.Error.WriteLine("Commands: activate KEY INSTANCE | retrieve KEY | trial | ping KEY | encrypt IN OUT | decrypt IN OUT | encrypt-string TEXT | decrypt-to-string IN");
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Shared by activate and retrieve: a null licence prints a fixed line, and the message
        /// goes through FormatJson, so a JSON refusal is indented while plain text such as HTTP 403
        /// Forbidden passes through.
        /// </summary>
        private static void PrintLicense((LicenseInfo, string) result)
        {
            var (license, message) = result;
            Console.WriteLine(license != null ? $"Licence {license.licenseKey}, expires {license.expiresAt}" : "No licence came back.");
            Console.WriteLine(BaseInfo.FormatJson(message));
        }
    }
}
