// Stand-in for the Oculus Integration's OVRInput (the headset's controllers, with values the host
// sets) and OVRSimpleJSON (handing on to System.Text.Json).
using System.Text.Json;
using UnityEngine;

public static class OVRInput
{
    public enum Axis2D { PrimaryThumbstick, SecondaryThumbstick }
    public enum Axis1D { PrimaryIndexTrigger, SecondaryIndexTrigger }
    public enum Button { PrimaryIndexTrigger, SecondaryIndexTrigger }

    private static readonly Dictionary<Axis2D, Vector2> sticks = new();
    private static readonly Dictionary<Axis1D, float> triggers = new();

    public static Vector2 Get(Axis2D axis) => sticks.GetValueOrDefault(axis);
    public static float Get(Axis1D axis) => triggers.GetValueOrDefault(axis);

    /// <summary>A trigger's button is down while its axis is past half way.</summary>
    public static bool Get(Button button) => Get((Axis1D)(int)button) > .5f;

    /// <summary>Fed by the host.</summary>
    public static void Set(Axis2D axis, Vector2 value) => sticks[axis] = value;
    public static void Set(Axis1D axis, float value) => triggers[axis] = value;

    internal static void Clear()
    {
        sticks.Clear();
        triggers.Clear();
    }
}

namespace OVRSimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new JSONNode(JsonDocument.Parse(aJSON).RootElement);
    }

    public class JSONNode
    {
        private readonly JsonElement? element;

        internal JSONNode(JsonElement? element) => this.element = element;

        public JSONNode this[int index] => new JSONNode(element?.ValueKind == JsonValueKind.Array && index < element.Value.GetArrayLength() ? element.Value[index] : null);
        public JSONNode this[string key] => new JSONNode(element?.ValueKind == JsonValueKind.Object && element.Value.TryGetProperty(key, out var value) ? value : null);

        /// <summary>True where a value is there.</summary>
        public static implicit operator bool(JSONNode node) => node?.element is { ValueKind: not JsonValueKind.Null };

        /// <summary>The JSON text: a string keeps its quotes.</summary>
        public override string ToString() => element?.GetRawText() ?? "";
    }
}
