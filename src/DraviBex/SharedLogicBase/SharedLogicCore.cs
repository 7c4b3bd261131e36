/*
 * Builds the shared logic from a definitions object, host services and an optional saved state,
 * then runs commands. All definitions, services and modules are registered before any module is
 * injected, so modules may depend on each other in any order. States are saved and loaded per
 * module type name, and Process dispatches a payload to a [SharedCommand] method, then runs the
 * actions it queued.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MessagePack;
using UnityDI;

namespace DraviBex.SharedLogicBase
{
    /// <summary>
    /// The start of the shared logic: builds every module from the definitions, the host's services
    /// and the saved state, then processes the host's commands.
    /// </summary>
    public class SharedLogicCore
    {
        private readonly Container _container = new Container();
        private readonly List<SharedLogicModule> _modules = new List<SharedLogicModule>();
        private readonly List<Action> _scheduled = new List<Action>();

        public SharedLogicCore(object definitions, byte[] serializedState = null, params object[] services)
        {
            foreach (var field in definitions.GetType().GetFields())
            {
                // Any field that is not a List<T> is ignored.
                if (!field.FieldType.IsGenericType || field.FieldType.GetGenericTypeDefinition() != typeof(List<>))
                    continue;

                var list = field.GetValue(definitions);
                _container.RegisterInstance(field.FieldType, list);

                // Built from the same instances, so a def from the list and from the dictionary compare equal.
                var defType = field.FieldType.GetGenericArguments()[0];
                var idField = defType.GetField("Id");
                if (idField == null)
                    continue;
                // Keyed by each row's Id value; a duplicate Id keeps the later row, since the
                // indexer overwrites.
                var dictionary = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(string), defType));
                foreach (var def in (IEnumerable)list)
                    dictionary[idField.GetValue(def)] = def;
                _container.RegisterInstance(dictionary.GetType(), dictionary);
            }

            foreach (var service in services)
            {
                // Registered under each interface it implements, not its own class, so a module
                // injects IIapValidator rather than the concrete validator.
                foreach (var type in service.GetType().GetInterfaces())
                    _container.RegisterInstance(type, service);
            }

            foreach (var type in typeof(SharedLogicModule).Assembly.GetTypes())
            {
                if (type.IsAbstract || !typeof(SharedLogicModule).IsAssignableFrom(type))
                    continue;

                var module = (SharedLogicModule)Activator.CreateInstance(type);
                // Every ScheduledAction built on this caller now queues into _scheduled, which
                // Process clears and runs.
                module.ScheduledActionCaller.Scheduled = _scheduled;
                _container.RegisterInstance(type, module);
                _modules.Add(module);
            }

            // Injection waits until every module exists, so a module can depend on one created
            // after it.
            foreach (var module in _modules)
                _container.BuildUp(module);

            var savedStates = serializedState == null
                ? new Dictionary<string, byte[]>()
                : MessagePackSerializer.Deserialize<Dictionary<string, byte[]>>(serializedState);
            // Higher MakeDefaultStatePriority goes first; Migrate runs after a loaded and a
            // default state alike.
            foreach (var module in _modules.OrderByDescending(m => m.MakeDefaultStatePriority))
            {
                byte[] state;
                if (savedStates.TryGetValue(module.GetType().Name, out state))
                    module.SerializedState = state;
                else
                    module.MakeDefaultState();
                module.Migrate();
            }
        }

        public IEnumerable<SharedLogicModule> Modules => _modules;

        public T GetModule<T>() where T : SharedLogicModule
        {
            return (T)_container.Resolve(typeof(T));
        }

        /// <summary>
        /// Every module's state, keyed by the module's type name.
        /// </summary>
        public byte[] SerializedState
        {
            get
            {
                var states = new Dictionary<string, byte[]>();
                foreach (var module in _modules)
                {
                    // A module whose state is null is left out of the map and gets
                    // MakeDefaultState on the next load.
                    var state = module.SerializedState;
                    if (state != null)
                        states[module.GetType().Name] = state;
                }
                return MessagePackSerializer.Serialize(states);
            }
        }

        /// <summary>
        /// Runs the [SharedCommand] method named by the payload's type, "Module_Method", with the
        /// payload's properties as its arguments, then the actions it scheduled.
        /// </summary>
        public object Process(object command, DateTime timestamp)
        {
            var name = command.GetType().Name;
            // Split at the first underscore: "A_B_C" looks for module A and method B_C; with no
            // underscore no module is found and the call throws below.
            var separator = name.IndexOf('_');
            var module = separator < 0 ? null : _modules.FirstOrDefault(m => m.GetType().Name == name.Substring(0, separator));
            var method = module?.GetType().GetMethod(name.Substring(separator + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || !method.IsDefined(typeof(SharedCommandAttribute)))
                throw new InvalidOperationException("No shared command for " + name);

            // Set before the call so a module reads the time sent with the command rather than the
            // clock.
            foreach (var m in _modules)
                m.CommandTimestamp = timestamp;

            // Each parameter takes the payload's public property of the same name, in parameter
            // order.
            var arguments = method.GetParameters()
                .Select(p => command.GetType().GetProperty(p.Name).GetValue(command))
                .ToArray();
            // Cleared right before the call so only this command's actions run afterwards.
            _scheduled.Clear();
            // DoNotWrapExceptions passes the method's own exception up instead of a
            // TargetInvocationException; the queued actions are then not run.
            var result = method.Invoke(module, BindingFlags.DoNotWrapExceptions, null, arguments, null);

            // Looping over a copy lets an action schedule more without breaking the loop; those
            // later ones are not run by this command.
            foreach (var action in _scheduled.ToList())
                action();
            return result;
        }
    }
}
