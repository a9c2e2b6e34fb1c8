// Stand-in for Apple Mobile Device Support (iTunesMobileDevice, CoreFoundation, AirTrafficHost) and the
// iPhones behind it. This part plays the device's app services: installation_proxy and springboardservices.
// An installed app is the folder Applications/<bundle id> of the device: its Info.plist, the .app bundle
// and Documents.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Claunia.PropertyList;

namespace IPhoneConnector
{
    public static partial class AppleMobileDeviceAPI
    {
        private static NSDictionary ReadAppInfo(string container)
        {
            string info = Path.Combine(container, "Info.plist");
            return File.Exists(info) ? PropertyListParser.Parse(info) as NSDictionary : null;
        }

        private static string FindBundle(string container)
        {
            return Directory.Exists(container) ? Directory.GetDirectories(container, "*.app").FirstOrDefault() : null;
        }

        /// <summary>installation_proxy: Browse, Install, Uninstall, Archive.</summary>
        internal sealed class InstallationProxyService : PlistService
        {
            private readonly string folder;
            private readonly string applications;

            public InstallationProxyService(string deviceFolder)
            {
                folder = deviceFolder;
                applications = Path.Combine(deviceFolder, "Applications");
            }

            protected override void Handle(NSObject message)
            {
                NSDictionary request = message as NSDictionary ?? new NSDictionary();
                string command = request.ObjectForKey("Command")?.ToString();
                try
                {
                    switch (command)
                    {
                        case "Browse":
                            Browse(request.ObjectForKey("ClientOptions") as NSDictionary);
                            break;
                        case "Install":
                            Install(request.ObjectForKey("PackagePath")?.ToString());
                            break;
                        case "Uninstall":
                            Uninstall(request.ObjectForKey("ApplicationIdentifier")?.ToString());
                            break;
                        case "Archive":
                            NSDictionary options = request.ObjectForKey("ClientOptions") as NSDictionary;
                            Archive(request.ObjectForKey("ApplicationIdentifier")?.ToString(), options?.ObjectForKey("ArchiveType")?.ToString() ?? "All");
                            break;
                        default:
                            Fail("UnknownCommand");
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Fail("APIInternalError: " + ex.Message);
                }
            }

            private void Fail(string error)
            {
                NSDictionary reply = new NSDictionary();
                reply.Add("Error", error);
                Send(reply);
            }

            private void Status(string status, int percent)
            {
                NSDictionary reply = new NSDictionary();
                reply.Add("Status", status);
                if (percent >= 0)
                {
                    reply.Add("PercentComplete", percent);
                }
                Send(reply);
            }

            private string Container(string identifier)
            {
                string container = string.IsNullOrEmpty(identifier) || identifier.IndexOfAny(new[] { '/', '\\' }) >= 0 ? null : Path.Combine(applications, identifier);
                return container != null && Directory.Exists(container) ? container : null;
            }

            private void Browse(NSDictionary options)
            {
                NSArray wanted = options?.ObjectForKey("ReturnAttributes") as NSArray;
                List<NSObject> list = new List<NSObject>();
                foreach (string container in Directory.Exists(applications) ? Directory.GetDirectories(applications) : new string[0])
                {
                    NSDictionary info = ReadAppInfo(container) ?? new NSDictionary();
                    NSDictionary app = new NSDictionary();
                    foreach (KeyValuePair<string, NSObject> item in info)
                    {
                        app.Add(item.Key, item.Value);
                    }
                    app["CFBundleIdentifier"] = new NSString(Path.GetFileName(container));
                    if (!app.ContainsKey("ApplicationType"))
                    {
                        app.Add("ApplicationType", "User");
                    }
                    string bundle = FindBundle(container);
                    long size = bundle == null ? 0 : new DirectoryInfo(bundle).GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    app["StaticDiskUsage"] = new NSNumber(size);
                    if (wanted != null)
                    {
                        foreach (string key in app.Keys.ToList())
                        {
                            if (!wanted.Contains(new NSString(key)))
                            {
                                app.Remove(key);
                            }
                        }
                    }
                    list.Add(app);
                }
                NSDictionary reply = new NSDictionary();
                reply.Add("CurrentList", new NSArray(list.ToArray()));
                reply.Add("Status", "BrowsingApplications");
                Send(reply);
                Status("Complete", -1);
            }

            private void Install(string packagePath)
            {
                string package = packagePath == null ? null : Path.Combine(folder, "Media", packagePath.TrimStart('/'));
                if (package == null || !File.Exists(package))
                {
                    Fail("PackageInspectionFailed");
                    return;
                }
                Status("CreatingStagingDirectory", 5);
                string staging = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
                try
                {
                    ZipFile.ExtractToDirectory(package, staging);
                    string payload = Path.Combine(staging, "Payload");
                    string bundle = Directory.Exists(payload) ? Directory.GetDirectories(payload, "*.app").FirstOrDefault() : null;
                    NSDictionary info = bundle == null ? null : ReadAppInfo(bundle);
                    string identifier = info?.ObjectForKey("CFBundleIdentifier")?.ToString();
                    if (string.IsNullOrEmpty(identifier))
                    {
                        Fail("PackageInspectionFailed");
                        return;
                    }
                    Status("CopyingApplication", 60);
                    string container = Path.Combine(applications, identifier);
                    string oldBundle = FindBundle(container);
                    if (oldBundle != null)
                    {
                        Directory.Delete(oldBundle, true);
                    }
                    Directory.CreateDirectory(Path.Combine(container, "Documents"));
                    Directory.Move(bundle, Path.Combine(container, Path.GetFileName(bundle)));
                    info["ApplicationType"] = new NSString("User");
                    PropertyListParser.SaveAsXml(info, new FileInfo(Path.Combine(container, "Info.plist")));
                    Status("Complete", -1);
                }
                catch (InvalidDataException)
                {
                    Fail("PackageExtractionFailed");
                }
                finally
                {
                    if (Directory.Exists(staging))
                    {
                        Directory.Delete(staging, true);
                    }
                }
            }

            private void Uninstall(string identifier)
            {
                string container = Container(identifier);
                if (container == null)
                {
                    Fail("APIInternalError");
                    return;
                }
                Status("RemovingApplication", 50);
                Directory.Delete(container, true);
                Status("Complete", -1);
            }

            private void Archive(string identifier, string archiveType)
            {
                string container = Container(identifier);
                if (container == null)
                {
                    Fail("APIInternalError");
                    return;
                }
                string archives = Path.Combine(folder, "Media", "ApplicationArchives");
                Directory.CreateDirectory(archives);
                string zip = Path.Combine(archives, identifier + ".zip");
                if (File.Exists(zip))
                {
                    File.Delete(zip);
                }
                Status("ArchivingApplication", 30);
                using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(container, "*", SearchOption.AllDirectories))
                    {
                        string name = file.Substring(container.Length + 1).Replace('\\', '/');
                        bool isDocument = name.StartsWith("Documents/", StringComparison.Ordinal);
                        if (archiveType == "All" || (archiveType == "DocumentsOnly") == isDocument)
                        {
                            archive.CreateEntryFromFile(file, name);
                        }
                    }
                }
                Status("Complete", -1);
            }
        }

        /// <summary>
        /// springboardservices: getIconPNGData {bundleId} gives the app bundle's icon file; getIconState gives one
        /// home-screen page with every installed app.
        /// </summary>
        internal sealed class SpringBoardService : PlistService
        {
            private readonly string applications;

            public SpringBoardService(string deviceFolder)
            {
                applications = Path.Combine(deviceFolder, "Applications");
            }

            protected override void Handle(NSObject message)
            {
                NSDictionary request = message as NSDictionary;
                if (request?.ObjectForKey("command")?.ToString() == "getIconState")
                {
                    List<NSObject> page = new List<NSObject>();
                    foreach (string container in Directory.Exists(applications) ? Directory.GetDirectories(applications) : new string[0])
                    {
                        NSDictionary info = ReadAppInfo(container);
                        NSDictionary icon = new NSDictionary();
                        icon.Add("bundleIdentifier", Path.GetFileName(container));
                        icon.Add("displayName", info?.ObjectForKey("CFBundleDisplayName")?.ToString() ?? Path.GetFileName(container));
                        page.Add(icon);
                    }
                    Send(new NSArray(new NSArray(), new NSArray(page.ToArray())));
                    return;
                }
                NSDictionary reply = new NSDictionary();
                string identifier = request?.ObjectForKey("bundleId")?.ToString();
                if (request?.ObjectForKey("command")?.ToString() == "getIconPNGData" && !string.IsNullOrEmpty(identifier)
                    && identifier.IndexOfAny(new[] { '/', '\\' }) < 0)
                {
                    string container = Path.Combine(applications, identifier);
                    string bundle = FindBundle(container);
                    string iconName = ReadAppInfo(container)?.ObjectForKey("CFBundleIconFile")?.ToString() ?? "Icon.png";
                    string icon = bundle == null ? null : Path.Combine(bundle, iconName);
                    if (icon != null && File.Exists(icon))
                    {
                        reply.Add("pngData", new NSData(File.ReadAllBytes(icon)));
                    }
                }
                Send(reply);
            }
        }
    }
}
