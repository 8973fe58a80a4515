// Stand-in for the Sfs2X client API (SmartFoxServer 2X), written from its callers: typed data objects.
// Values keep their type: a getter of another type throws InvalidCastException; a missing key gives default.
using System;
using System.Collections.Generic;

namespace Sfs2X.Entities.Data
{
    public interface ISFSObject
    {
        bool ContainsKey(string key);
        bool GetBool(string key);
        int GetInt(string key);
        float GetFloat(string key);
        double GetDouble(string key);
        string GetUtfString(string key);
        int[] GetIntArray(string key);
        double[] GetDoubleArray(string key);
        string[] GetUtfStringArray(string key);
        ISFSObject GetSFSObject(string key);
        ISFSArray GetSFSArray(string key);
        void PutBool(string key, bool val);
        void PutInt(string key, int val);
        void PutFloat(string key, float val);
        void PutDouble(string key, double val);
        void PutUtfString(string key, string val);
        void PutIntArray(string key, int[] val);
        void PutDoubleArray(string key, double[] val);
        void PutUtfStringArray(string key, string[] val);
        void PutSFSObject(string key, ISFSObject val);
        void PutSFSArray(string key, ISFSArray val);
    }

    public class SFSObject : ISFSObject
    {
        internal readonly Dictionary<string, object> data = new Dictionary<string, object>();

        public static SFSObject NewInstance() { return new SFSObject(); }

        T Get<T>(string key) { return data.TryGetValue(key, out object v) && v != null ? (T)v : default(T); }

        public bool ContainsKey(string key) { return data.ContainsKey(key); }
        public bool GetBool(string key) { return Get<bool>(key); }
        public int GetInt(string key) { return Get<int>(key); }
        public float GetFloat(string key) { return Get<float>(key); }
        public double GetDouble(string key) { return Get<double>(key); }
        public string GetUtfString(string key) { return Get<string>(key); }
        public int[] GetIntArray(string key) { return Get<int[]>(key); }
        public double[] GetDoubleArray(string key) { return Get<double[]>(key); }
        public string[] GetUtfStringArray(string key) { return Get<string[]>(key); }
        public ISFSObject GetSFSObject(string key) { return Get<ISFSObject>(key); }
        public ISFSArray GetSFSArray(string key) { return Get<ISFSArray>(key); }

        public void PutBool(string key, bool val) { data[key] = val; }
        public void PutInt(string key, int val) { data[key] = val; }
        public void PutFloat(string key, float val) { data[key] = val; }
        public void PutDouble(string key, double val) { data[key] = val; }
        public void PutUtfString(string key, string val) { data[key] = val; }
        public void PutIntArray(string key, int[] val) { data[key] = val; }
        public void PutDoubleArray(string key, double[] val) { data[key] = val; }
        public void PutUtfStringArray(string key, string[] val) { data[key] = val; }
        public void PutSFSObject(string key, ISFSObject val) { data[key] = val; }
        public void PutSFSArray(string key, ISFSArray val) { data[key] = val; }

        // Deep copy of a value crossing between client and server, as if serialized.
        internal static object Copy(object v)
        {
            if (v is SFSObject o) return CopyOf(o);
            if (v is SFSArray a) return a.Clone();
            if (v is Array arr) return arr.Clone();
            return v;
        }

        internal static SFSObject CopyOf(ISFSObject src)
        {
            var o = new SFSObject();
            if (src is SFSObject s)
                foreach (var kv in s.data) o.data[kv.Key] = Copy(kv.Value);
            return o;
        }
    }

    public interface ISFSArray
    {
        int Count { get; }
        int Size();
        ISFSObject GetSFSObject(int index);
        int[] GetIntArray(int index);
        string GetUtfString(int index);
        void AddSFSObject(ISFSObject val);
        void AddIntArray(int[] val);
        void AddUtfString(string val);
    }

    public class SFSArray : ISFSArray
    {
        readonly List<object> data = new List<object>();

        public int Count { get { return data.Count; } }
        public int Size() { return data.Count; }
        public ISFSObject GetSFSObject(int index) { return (ISFSObject)data[index]; }
        public int[] GetIntArray(int index) { return (int[])data[index]; }
        public string GetUtfString(int index) { return (string)data[index]; }
        public void AddSFSObject(ISFSObject val) { data.Add(val); }
        public void AddIntArray(int[] val) { data.Add(val); }
        public void AddUtfString(string val) { data.Add(val); }

        internal SFSArray Clone()
        {
            var a = new SFSArray();
            foreach (var v in data) a.data.Add(SFSObject.Copy(v));
            return a;
        }
    }
}
