// Makes the news files that the Supervisor downloads, SupervisorInfo_<culture>.rdf, from SupervisorInfo.xml: the text
// encrypted by the framework's FxEncrypter, which SpvServer.ParseRDFFile decrypts. One file for the invariant culture
// (its name is empty: the machine's LANG is C.UTF-8 or unset) and one for en-US (LANG=en_US.UTF-8, or -UIculture en-US).
// From the repository's root, after the build: csharp -r:bin/CymeNix.Framework.dll 005_SupervisorCore/Try/news/make-rdf.csx
using System.IO;
string folder = Path.Combine("005_SupervisorCore", "Try", "news");
string text = File.ReadAllText(Path.Combine(folder, "SupervisorInfo.xml"));
using (CymeNix.Framework.FxEncrypter encrypter = new CymeNix.Framework.FxEncrypter())
{
	byte[] data = encrypter.Encrypt(text);
	foreach (string culture in new string[] { "", "en-us" })
		File.WriteAllBytes(Path.Combine(folder, "SupervisorInfo_" + culture + ".rdf"), data);
}
Console.WriteLine("made " + Path.Combine(folder, "SupervisorInfo_.rdf") + " and SupervisorInfo_en-us.rdf");
