// Stand-in for the upgrade-control server that AppUpgradeFrm (001) asks whether a newer version
// of a product is meant for it, and for the download server of the upgrade packages. Answers
// from stubs/upgrade.json: { "<product id>": [ { verctrl, allkey, dskey, dsvalue, shkey, shvalue,
// active, file, fileurl, content, time, ..., "files": { "<path in package>": "<text>" } } ] }.
// A package is the zip of its version's "files", made at each download. Routes (under /upgrade):
//   produce/UpGrade/selectUpGrade  body {cpId, now_verctrl} -> {code, msg, cpmc, verinfo[]}
//   download?file=<file>            -> the zip of that version's files
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace StubServer
{
    public class UpgradeRoutes : IRoutes
    {
        public void Map(Stub stub)
        {
            stub.Map("/upgrade/produce/UpGrade/selectUpGrade", call =>
            {
                string cpId = call.Param("cpId");
                JArray versions = stub.Data("upgrade.json")[cpId] as JArray;
                if (versions == null)
                {
                    call.Json(new JObject { ["code"] = "404", ["msg"] = "产品" + cpId + "没有升级信息", ["cpmc"] = cpId, ["verinfo"] = new JArray() });
                    return;
                }
                JArray verinfo = new JArray();
                foreach (JObject v in versions.Cast<JObject>())
                {
                    JObject d = (JObject)v.DeepClone();
                    d.Remove("files");
                    // A relative fileurl in the data is one of this server's own download paths.
                    if (((string)d["fileurl"] ?? "").StartsWith("/")) d["fileurl"] = stub.BaseUrl + (string)d["fileurl"];
                    verinfo.Add(d);
                }
                call.Json(new JObject { ["code"] = "200", ["msg"] = "成功", ["cpmc"] = cpId, ["verinfo"] = verinfo });
            });

            stub.Map("/upgrade/download", call =>
            {
                string file = call.Param("file");
                JObject version = stub.Data("upgrade.json").Properties().SelectMany(p => p.Value.Children<JObject>())
                    .FirstOrDefault(v => (string)v["file"] == file);
                if (version == null)
                {
                    call.Text("no package " + file, "text/plain", 404);
                    return;
                }
                MemoryStream ms = new MemoryStream();
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (JProperty f in ((JObject)version["files"] ?? new JObject()).Properties())
                    {
                        using (StreamWriter w = new StreamWriter(zip.CreateEntry(f.Name).Open(), new UTF8Encoding(false)))
                            w.Write((string)f.Value);
                    }
                }
                call.Bytes(ms.ToArray(), "application/zip");
            });
        }
    }
}
