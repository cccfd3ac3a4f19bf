// Stand-in for the cloud provisioning service of the app provisioning plug-in (002): answers
// /mp/udc/v2/* from the "provisioning" section of the data file (devices and their entitled
// software, with plain licence keys) and serves each module's files from
// <data file folder>/aps/<moduleFruPn>/. Licence keys go out split into two Shamir shares, each
// encrypted (ECIES) for the request's public key; progress reports are kept per device until a
// clearUserSoftware request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Macs;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;

namespace Backend
{
    /// <summary>
    /// The provisioning service: entitlements, licence keys, download lists and progress reports.
    /// </summary>
    public class ProvisioningService : IBackendService
    {
        private const string ApiPath = "/mp/udc/v2/";
        private const string FilesPath = "/aps/";
        private static readonly SecureRandom _random = new SecureRandom();
        private readonly JObject _data;
        private readonly string _filesDirectory;
        private readonly string _baseUrl;
        private readonly ConcurrentDictionary<string, List<JObject>> _reports = new ConcurrentDictionary<string, List<JObject>>();

        /// <summary>
        /// Serves the "provisioning" section of the data; module files lie under
        /// &lt;dataDirectory&gt;/aps and are downloaded from baseUrl.
        /// </summary>
        public ProvisioningService(JObject data, string dataDirectory, string baseUrl)
        {
            _data = data["provisioning"] as JObject ?? new JObject();
            _filesDirectory = Path.Combine(dataDirectory, "aps");
            _baseUrl = baseUrl;
        }

        public bool Handle(HttpListenerContext context, string body)
        {
            var path = context.Request.Url.AbsolutePath;
            if (path.StartsWith(FilesPath, StringComparison.Ordinal))
            {
                ServeFile(context, Uri.UnescapeDataString(path.Substring(FilesPath.Length)));
                return true;
            }
            if (!path.StartsWith(ApiPath, StringComparison.Ordinal))
            {
                return false;
            }
            var type = path.Substring(ApiPath.Length);
            var deviceId = context.Request.QueryString["deviceId"] ?? "";
            var parameters = (JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None })["parameters"] as JObject) ?? new JObject();
            var result = Answer(type, deviceId, parameters);
            if (result == null)
            {
                return false;
            }
            var reply = new JObject { ["type"] = type, ["result"] = result };
            BackendServer.Reply(context, 200, "application/json", reply.ToString(Formatting.None));
            return true;
        }

        private JObject Answer(string type, string deviceId, JObject parameters)
        {
            var entitled = EntitledSoftware(deviceId);
            var module = entitled.SelectMany(sw => sw["moduleList"].Select(m => new { Software = sw, Module = (JObject)m }))
                .FirstOrDefault(m => (string)m.Software["l1FruPn"] == (string)parameters["l1FruPn"] && (string)m.Module["moduleFruPn"] == (string)parameters["moduleFruPn"]);
            switch (type)
            {
                case "hasEntitlement":
                    return Result(0, "", new JObject { ["hasEntitlement"] = entitled.Any() });
                case "entitlement":
                    var swList = new JArray(entitled.Select(sw => EncryptLicenseKey((JObject)sw.DeepClone(), (string)parameters["publicKey"])));
                    return Result(0, "", new JObject { ["hasEntitlement"] = entitled.Any(), ["hasPreinstallSw"] = entitled.Any(sw => (bool?)sw["preinstallSw"] == true), ["swCount"] = swList.Count, ["swList"] = swList });
                case "requestRedemptionCode":
                    return module == null ? Result(1, "The device is not entitled to this module.")
                        : Result(0, "", new JObject { ["redemptionInfo"] = new JObject { ["licenseKey"] = EncryptLicenseKey((string)module.Module["licenseKey"], (string)parameters["publicKey"]), ["redemptionUrl"] = module.Module["redemptionUrl"] } });
                case "downloadRequest":
                    return module == null ? Result(1, "The device is not entitled to this module.")
                        : Result(0, "", new JObject { ["l1FruPn"] = parameters["l1FruPn"], ["moduleFruPn"] = parameters["moduleFruPn"], ["fileList"] = FileList((string)parameters["moduleFruPn"]) });
                case "downloadProgress":
                case "installProgress":
                    var reports = _reports.GetOrAdd(deviceId, _ => new List<JObject>());
                    lock (reports)
                    {
                        reports.Add(new JObject { ["type"] = type, ["parameters"] = parameters });
                        return Result(0, "Progress recorded.", new JObject { ["reports"] = new JArray(reports) });
                    }
                case "clearUserSoftware":
                    _reports.TryRemove(deviceId, out var cleared);
                    return Result(0, "User software cleared.", new JObject { ["cleared"] = cleared?.Count ?? 0 });
                default:
                    return null;
            }
        }

        private List<JObject> EntitledSoftware(string deviceId)
        {
            var l1FruPns = (_data["devices"]?[deviceId] as JArray)?.Select(l1 => (string)l1).ToList() ?? new List<string>();
            return (_data["software"] as JArray ?? new JArray()).Cast<JObject>().Where(sw => l1FruPns.Contains((string)sw["l1FruPn"])).ToList();
        }

        private static JObject Result(int code, string message, JObject fields = null)
        {
            var result = new JObject { ["code"] = code, ["message"] = message };
            result.Merge(fields ?? new JObject());
            return result;
        }

        private JArray FileList(string moduleFruPn)
        {
            var directory = Path.Combine(_filesDirectory, moduleFruPn);
            var files = Directory.Exists(directory) ? Directory.GetFiles(directory).OrderBy(f => f, StringComparer.Ordinal) : Enumerable.Empty<string>();
            return new JArray(files.Select(file => new JObject
            {
                ["name"] = Path.GetFileName(file),
                ["crc"] = Crc32(File.ReadAllBytes(file)),
                ["size"] = new FileInfo(file).Length,
                ["downloadUrl"] = _baseUrl + FilesPath.TrimStart('/') + moduleFruPn + "/" + Uri.EscapeDataString(Path.GetFileName(file))
            }));
        }

        private void ServeFile(HttpListenerContext context, string relativePath)
        {
            var file = Path.GetFullPath(Path.Combine(_filesDirectory, relativePath));
            if (!file.StartsWith(_filesDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(file))
            {
                BackendServer.Reply(context, 404, "text/plain", "Not found");
                return;
            }
            // A delay between blocks (downloadDelayMs in the data) makes a slow download.
            var delay = (int?)_data["downloadDelayMs"] ?? 0;
            var bytes = File.ReadAllBytes(file);
            context.Response.ContentType = "application/octet-stream";
            context.Response.ContentLength64 = bytes.Length;
            for (var offset = 0; offset < bytes.Length; offset += 16384)
            {
                context.Response.OutputStream.Write(bytes, offset, Math.Min(16384, bytes.Length - offset));
                context.Response.OutputStream.Flush();
                Thread.Sleep(delay);
            }
            context.Response.Close();
        }

        private static JObject EncryptLicenseKey(JObject software, string publicKey)
        {
            foreach (var module in software["moduleList"] ?? new JArray())
            {
                module["licenseKey"] = EncryptLicenseKey((string)module["licenseKey"], publicKey);
            }
            return software;
        }

        /// <summary>
        /// "share1,share2,prime": the key as a number split into two Shamir shares (threshold 2)
        /// over a new prime, each share encrypted for the public key; "" and "OnRequest" stay.
        /// </summary>
        private static string EncryptLicenseKey(string licenseKey, string publicKey)
        {
            if (string.IsNullOrEmpty(licenseKey) || licenseKey == "OnRequest")
            {
                return licenseKey;
            }
            var secret = new BigInteger(1, Encoding.UTF8.GetBytes(licenseKey));
            var prime = BigInteger.ProbablePrime(secret.BitLength + 64, _random);
            var slope = new BigInteger(prime.BitLength - 1, _random);
            var shares = new[] { 1, 2 }.Select(x => x + ":" + secret.Add(slope.Multiply(BigInteger.ValueOf(x))).Mod(prime).ToString(16));
            return string.Join(",", shares.Select(share => Encrypt(share, publicKey))) + "," + prime.ToString(16);
        }

        /// <summary>
        /// ECIES: an ephemeral key pair on the recipient's curve, ECDH, KDF2 with SHA-256 and
        /// HMAC-SHA-256; the hex of the ephemeral public point followed by the cipher text.
        /// </summary>
        private static string Encrypt(string text, string publicKey)
        {
            var recipient = (ECPublicKeyParameters)PublicKeyFactory.CreateKey(Hex.Decode(publicKey));
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(recipient.Parameters, _random));
            var ephemeral = generator.GenerateKeyPair();
            var engine = new IesEngine(new ECDHBasicAgreement(), new Kdf2BytesGenerator(new Sha256Digest()), new HMac(new Sha256Digest()));
            engine.Init(true, ephemeral.Private, recipient, new IesParameters(new byte[0], new byte[0], 256));
            var plain = Encoding.UTF8.GetBytes(text);
            return Hex.ToHexString(((ECPublicKeyParameters)ephemeral.Public).Q.GetEncoded(false)) + Hex.ToHexString(engine.ProcessBlock(plain, 0, plain.Length));
        }

        private static string Crc32(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }
            return (~crc).ToString("x8");
        }
    }
}
