// Stand-in for FishNet's IL code generation. src/Game.csproj runs this on its freshly
// compiled assembly: [Replicate] methods get a default ReplicateState, and
// [ObserversRpc(ExcludeOwner = true)] methods return early on the owner.
using System;
using System.IO;
using System.Linq;
using Mono.Cecil;
using Mono.Cecil.Cil;
using Mono.Cecil.Rocks;

internal static class Program
{
    private const string MarkerName = "<CodeGen>Processed";
    private const string ReplicateAttribute = "FishNet.Object.Prediction.ReplicateAttribute";
    private const string ReplicateState = "FishNet.Object.Prediction.ReplicateState";
    private const string ObserversRpcAttribute = "FishNet.Object.ObserversRpcAttribute";

    private static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: CodeGen <path/to/Game.dll> <reference-dir> [more dirs...]");
            return 2;
        }
        try
        {
            Console.WriteLine(Process(args[0], args.Skip(1).ToArray()));
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("CodeGen: error processing " + args[0] + ": " + e.Message);
            return 1;
        }
    }

    private static string Process(string path, string[] searchDirs)
    {
        string pdbPath = Path.ChangeExtension(path, ".pdb");
        bool hasSymbols = File.Exists(pdbPath);
        using var resolver = new DefaultAssemblyResolver();
        resolver.AddSearchDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        foreach (string dir in searchDirs)
            resolver.AddSearchDirectory(dir);

        // Read everything into memory so the files can be overwritten afterwards.
        var parameters = new ReaderParameters { ReadWrite = false, InMemory = true, AssemblyResolver = resolver, ReadSymbols = hasSymbols };
        if (hasSymbols)
            parameters.SymbolStream = new MemoryStream(File.ReadAllBytes(pdbPath));
        using var assembly = AssemblyDefinition.ReadAssembly(new MemoryStream(File.ReadAllBytes(path)), parameters);
        ModuleDefinition module = assembly.MainModule;

        if (module.Types.Any(t => t.Name == MarkerName))
            return "CodeGen: " + Path.GetFileName(path) + " already processed";

        int rewritten = 0;
        foreach (TypeDefinition type in module.GetTypes().ToList())
        {
            foreach (MethodDefinition method in type.Methods.Where(m => m.HasBody))
            {
                if (HasAttribute(method, ReplicateAttribute))
                {
                    ParameterDefinition state = method.Parameters.FirstOrDefault(p => p.ParameterType.FullName == ReplicateState);
                    if (state != null)
                    {
                        RewriteReplicate(method, state);
                        rewritten++;
                    }
                }
                CustomAttribute rpc = method.CustomAttributes.FirstOrDefault(a => a.AttributeType.FullName == ObserversRpcAttribute);
                if (rpc != null && ExcludesOwner(rpc))
                {
                    RewriteExcludeOwner(method);
                    rewritten++;
                }
            }
        }

        module.Types.Add(new TypeDefinition("", MarkerName,
            TypeAttributes.NotPublic | TypeAttributes.Sealed | TypeAttributes.Abstract, module.TypeSystem.Object));
        assembly.Write(path, new WriterParameters { WriteSymbols = hasSymbols });
        return "CodeGen: rewrote " + rewritten + " method(s) in " + Path.GetFileName(path);
    }

    private static bool HasAttribute(MethodDefinition method, string fullName)
    {
        return method.CustomAttributes.Any(a => a.AttributeType.FullName == fullName);
    }

    private static bool ExcludesOwner(CustomAttribute attribute)
    {
        return attribute.Properties.Concat(attribute.Fields)
            .Any(a => a.Name == "ExcludeOwner" && a.Argument.Value is bool b && b);
    }

    // if (state == Invalid) state = Ticked | (this.HasAuthority ? Created : Invalid);
    private static void RewriteReplicate(MethodDefinition method, ParameterDefinition state)
    {
        MethodReference hasAuthority = FindGetter(method, "get_HasAuthority");
        method.Body.SimplifyMacros();
        ILProcessor il = method.Body.GetILProcessor();
        Instruction first = method.Body.Instructions[0];
        Instruction created = il.Create(OpCodes.Ldc_I4_4);
        Instruction combine = il.Create(OpCodes.Or);
        il.InsertBefore(first, il.Create(OpCodes.Ldarg, state));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, first));
        il.InsertBefore(first, il.Create(OpCodes.Ldc_I4_1));
        il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(first, il.Create(OpCodes.Callvirt, hasAuthority));
        il.InsertBefore(first, il.Create(OpCodes.Brtrue, created));
        il.InsertBefore(first, il.Create(OpCodes.Ldc_I4_0));
        il.InsertBefore(first, il.Create(OpCodes.Br, combine));
        il.InsertBefore(first, created);
        il.InsertBefore(first, combine);
        il.InsertBefore(first, il.Create(OpCodes.Starg, state));
        method.Body.OptimizeMacros();
    }

    // if (this.IsOwner) return;
    private static void RewriteExcludeOwner(MethodDefinition method)
    {
        MethodReference isOwner = FindGetter(method, "get_IsOwner");
        method.Body.SimplifyMacros();
        ILProcessor il = method.Body.GetILProcessor();
        Instruction first = method.Body.Instructions[0];
        il.InsertBefore(first, il.Create(OpCodes.Ldarg_0));
        il.InsertBefore(first, il.Create(OpCodes.Callvirt, isOwner));
        il.InsertBefore(first, il.Create(OpCodes.Brfalse, first));
        il.InsertBefore(first, il.Create(OpCodes.Ret));
        method.Body.OptimizeMacros();
    }

    // Walks up the base-type chain of the method's declaring type to find a bool getter.
    private static MethodReference FindGetter(MethodDefinition method, string getterName)
    {
        if (method.IsStatic)
            throw new InvalidOperationException(method.FullName + " must be an instance method");
        for (TypeReference type = method.DeclaringType; type != null; type = type.Resolve()?.BaseType)
        {
            TypeDefinition definition = type.Resolve()
                ?? throw new InvalidOperationException("cannot resolve " + type.FullName + " (base of " + method.DeclaringType.FullName + ")");
            MethodDefinition getter = definition.Methods.FirstOrDefault(m =>
                m.Name == getterName && !m.IsStatic && !m.HasParameters && m.ReturnType.MetadataType == MetadataType.Boolean);
            if (getter != null)
                return method.Module.ImportReference(getter);
        }
        throw new InvalidOperationException(getterName + " not found for " + method.FullName);
    }
}
