// Replacement of the JSONObject plug-in (a JSON reader for Unity), written from its callers on System.Text.Json:
// parse a text, ask for a field, and write a field back as JSON text.
using System.Text.Json.Nodes;

public class JSONObject
{
    private readonly JsonNode _node;

    public JSONObject(string json) : this(JsonNode.Parse(json)) { }

    private JSONObject(JsonNode node) { _node = node; }

    public bool HasField(string name) { return _node is JsonObject o && o.ContainsKey(name); }

    public JSONObject this[string name] { get { return HasField(name) ? new JSONObject(_node[name]) : null; } }

    public override string ToString() { return _node == null ? "null" : _node.ToJsonString(); }
}
