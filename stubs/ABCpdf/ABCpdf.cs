// Stands in for WebSupergoo.ABCpdf10 (commercial, licensed; not served): the licence call always
// refuses, as the project's rules ask of a licence stand-in, so the PDF post-processing that needs it
// stops there. The other members are what DynamicReport calls, holding the file's bytes.
using System;
using System.Collections.Generic;
using System.IO;

namespace WebSupergoo.ABCpdf10
{
    public static class XSettings
    {
        public static void InstallRedistributionLicense(string license)
        { throw new Exception("ABCpdf: the license is not valid."); }
    }

    public class Doc : IDisposable
    {
        byte[] data = new byte[0];
        public List<Objects.IndirectObject> ObjectSoup { get; } = new List<Objects.IndirectObject>();
        public void SetInfo(int id, string type, string value) { }
        public void Read(string path) { data = File.ReadAllBytes(path); }
        public void Save(string path) { File.WriteAllBytes(path, data); }
        public void Clear() { }
        public void Dispose() { }
    }
}

namespace WebSupergoo.ABCpdf10.Atoms
{
    public class Atom
    {
        public static Atom GetItem(Atom atom, string name) { return null; }
    }
}

namespace WebSupergoo.ABCpdf10.Objects
{
    using WebSupergoo.ABCpdf10.Atoms;
    public class IndirectObject
    {
        public int ID { get; set; }
        public Atom Atom { get; set; }
        public IndirectObject ResolveObj(Atom atom) { return null; }
    }
    public class StreamObject : IndirectObject
    {
        string text = "";
        public int Length { get { return text.Length; } }
        public bool Decompress() { return true; }
        public string GetText() { return text; }
        public void SetText(string t) { text = t; }
        public void CompressFlate() { }
    }
    public class PixMap : StreamObject { }
    public class FontObject : IndirectObject { }
}
