using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;

// A launch of the game after the first in this test process starts as in a new process: the static state of the game's
// classes that an earlier launch set up (singletons, flags, caches) is cleared and set up again by their static
// initializers, each after those of the classes it uses; a class that no launch has used yet is left to the runtime, which
// sets it up when first used, as in a new process.
public static class Relaunch
{
    const BindingFlags Statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static readonly Assembly GameAssembly = typeof(Game).Assembly;
    static readonly Dictionary<short, OpCode> OpCodesByValue = typeof(OpCodes).GetFields().Select(f => (OpCode)f.GetValue(null)).ToDictionary(o => o.Value);
    // The runtime's own record of whether a class's static initializer has run (its method table's auxiliary data), read
    // without running it.
    static readonly Type MethodTable = typeof(object).Assembly.GetType("System.Runtime.CompilerServices.MethodTable");
    static readonly Type AuxiliaryData = typeof(object).Assembly.GetType("System.Runtime.CompilerServices.MethodTableAuxiliaryData");
    static readonly int AuxiliaryDataOffset = Marshal.OffsetOf(MethodTable, "AuxiliaryData").ToInt32();
    static readonly PropertyInfo IsClassInited = AuxiliaryData.GetProperty("IsClassInited", Members);
    static bool launched;

    public static void ResetStatics()
    {
        if (!launched)
        {
            launched = true;
            return;
        }

        var used = GameAssembly.GetTypes().Where(t => !t.ContainsGenericParameters && IsInitialized(t)).ToList();
        var previous = used.ToDictionary(t => t, t => Fields(t).ToDictionary(f => f, f => f.GetValue(null)));
        foreach (var field in used.SelectMany(t => Fields(t)).Where(f => !f.IsInitOnly))
        {
            field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
        }

        var done = new HashSet<Type>();
        foreach (var type in used)
        {
            Initialize(type, new HashSet<Type>(used), done, previous);
        }
    }

    static bool IsInitialized(Type type)
    {
        var auxiliaryData = Marshal.ReadIntPtr(type.TypeHandle.Value, AuxiliaryDataOffset);
        return (bool)IsClassInited.GetValue(Marshal.PtrToStructure(auxiliaryData, AuxiliaryData));
    }

    static IEnumerable<FieldInfo> Fields(Type type)
    {
        return type.GetFields(Statics).Where(f => !f.IsLiteral);
    }

    // Runs a class's static initializer again after those of the used classes it needs; one that can't run at the start
    // (it reads what only a later moment of the game sets) keeps what the earlier launch gave it.
    static void Initialize(Type type, HashSet<Type> used, HashSet<Type> done, Dictionary<Type, Dictionary<FieldInfo, object>> previous)
    {
        if (!done.Add(type) || type.TypeInitializer == null)
        {
            return;
        }

        foreach (var needed in TypesUsed(type.TypeInitializer, new HashSet<MethodBase>()).Where(used.Contains).Distinct().ToList())
        {
            Initialize(needed, used, done, previous);
        }

        try
        {
            Run(type.TypeInitializer);
        }
        catch (Exception)
        {
            foreach (var field in previous[type].Where(f => !f.Key.IsInitOnly))
            {
                field.Key.SetValue(null, field.Value);
            }
        }
    }

    // Calls a static initializer's body itself (reflection would not run it again).
    static void Run(ConstructorInfo initializer)
    {
        var method = new DynamicMethod("Rerun", null, Type.EmptyTypes, typeof(Relaunch).Module, true);
        var il = method.GetILGenerator();
        il.Emit(OpCodes.Ldc_I8, (long)initializer.MethodHandle.GetFunctionPointer());
        il.Emit(OpCodes.Conv_I);
        il.EmitCalli(OpCodes.Calli, CallingConventions.Standard, typeof(void), Type.EmptyTypes, null);
        il.Emit(OpCodes.Ret);
        ((Action)method.CreateDelegate(typeof(Action)))();
    }

    // The game's classes whose statics a method touches, or whose objects it makes, itself or through the game's methods it
    // calls.
    static IEnumerable<Type> TypesUsed(MethodBase method, HashSet<MethodBase> visited)
    {
        var il = method.Module.Assembly == GameAssembly && visited.Add(method) ? method.GetMethodBody()?.GetILAsByteArray() : null;
        if (il == null)
        {
            yield break;
        }

        var typeArgs = method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
        var methodArgs = method.IsGenericMethod ? method.GetGenericArguments() : null;
        for (var i = 0; i < il.Length;)
        {
            var code = il[i] == 0xFE ? OpCodesByValue[(short)(0xFE00 | il[i + 1])] : OpCodesByValue[il[i]];
            i += code.Size;
            var isMember = code.OperandType == OperandType.InlineMethod || code.OperandType == OperandType.InlineField;
            var token = isMember ? BitConverter.ToInt32(il, i) : 0;
            i += OperandSize(code.OperandType, il, i);
            MemberInfo member = null;
            try
            {
                member = isMember ? method.Module.ResolveMember(token, typeArgs, methodArgs) : null;
            }
            catch (ArgumentException)
            {
            }

            if (member is FieldInfo field && field.IsStatic)
            {
                yield return field.DeclaringType;
            }
            else if (member is MethodBase called)
            {
                if (called.IsStatic || called.IsConstructor)
                {
                    yield return called.DeclaringType;
                }
                foreach (var type in TypesUsed(called, visited))
                {
                    yield return type;
                }
                // A component added (a singleton behaviour made on first use) is awoken and enabled at once.
                var awoken = called.IsGenericMethod && called.Name == "AddComponent" ? called.GetGenericArguments()[0] : null;
                foreach (var message in new[] { "Awake", "OnEnable" }.Select(m => awoken?.GetMethod(m, Members)).Where(m => m != null))
                {
                    foreach (var type in TypesUsed(message, visited))
                    {
                        yield return type;
                    }
                }
            }
        }
    }

    static int OperandSize(OperandType type, byte[] il, int at)
    {
        switch (type)
        {
            case OperandType.InlineNone:
                return 0;
            case OperandType.ShortInlineBrTarget:
            case OperandType.ShortInlineI:
            case OperandType.ShortInlineVar:
                return 1;
            case OperandType.InlineVar:
                return 2;
            case OperandType.InlineI8:
            case OperandType.InlineR:
                return 8;
            case OperandType.InlineSwitch:
                return 4 + 4 * BitConverter.ToInt32(il, at);
            default:
                return 4;
        }
    }
}
