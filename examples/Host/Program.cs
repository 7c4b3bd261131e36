// The game client's part of running the shared logic: it hands the logic the definitions and the
// player's saved state, sends it the commands read from standard input, one a line
// ("TIMESTAMP COMMAND [JSON]"), and saves the state at the end of input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using DesertWars;
using DesertWars.GameSparksIntergration;
using DraviBex.SharedLogicBase;

var statePath = args[0];
SharedLogicSettings.IsDebug = args.Contains("--debug");

var definitions = DesertWarsDefinitions.Load(Path.Combine(AppContext.BaseDirectory, "Definitions.json"));
var savedState = File.Exists(statePath) ? File.ReadAllBytes(statePath) : null;
var core = new SharedLogicCore(definitions, savedState, new GameSparksIapValidator());
var json = new JsonSerializerOptions { IncludeFields = true };

// The screens subscribe to the modules' scheduled actions; here each one prints its name as it runs.
foreach (var module in core.Modules)
{
    foreach (var field in module.GetType().GetFields())
    {
        var type = field.FieldType;
        var action = field.GetValue(module);
        if (action == null || type != typeof(ScheduledAction) && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ScheduledAction<>)))
            continue;

        var label = $"{module.GetType().Name}.{field.Name}";
        var handler = type.IsGenericType
            ? (Delegate)typeof(ActionPrinter).GetMethod("For").MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new object[] { label, json })
            : (Action)(() => Console.WriteLine("  " + label));
        type.GetEvent("Action").AddEventHandler(action, handler);
    }
}

string line;
while ((line = Console.ReadLine()) != null)
{
    var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (parts.Length == 0)
        continue;

    var name = parts.Length > 1 ? parts[1] : parts[0];
    try
    {
        var type = typeof(SharedLogicCore).Assembly.GetType("S." + name)
            ?? throw new InvalidOperationException("No command type S." + name);
        var command = JsonSerializer.Deserialize(parts.Length > 2 ? parts[2] : "{}", type, json);
        var timestamp = DateTime.Parse(parts[0], CultureInfo.InvariantCulture);
        var result = core.Process(command, timestamp);
        Console.WriteLine($"{name} -> {JsonSerializer.Serialize(result, json)}");
    }
    catch (Exception e)
    {
        Console.WriteLine($"{name} failed: {e.Message}");
    }
}

File.WriteAllBytes(statePath, core.SerializedState);
foreach (var module in core.Modules)
{
    var state = module.GetType().GetProperty("State");
    if (state != null)
        Console.WriteLine($"{module.GetType().Name} {JsonSerializer.Serialize(state.GetValue(module), json)}");
}

static class ActionPrinter
{
    public static Action<T> For<T>(string label, JsonSerializerOptions json)
    {
        return value => Console.WriteLine($"  {label} {JsonSerializer.Serialize(value, json)}");
    }
}
