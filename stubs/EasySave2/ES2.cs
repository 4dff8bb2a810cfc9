// Stand-in for Easy Save 2 (ES2, ES2Reader, ES2Writer): sequential save files under
// Application.persistentDataPath. A file is a JSON array with one entry for each value written, in order;
// objects are written as Unity would serialize them (see ES2Types.UnityContractResolver).
using System;
using System.Collections.Generic;
using System.IO;
using ES2Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public static class ES2
{
    internal static readonly JsonSerializer serializer_ = JsonSerializer.Create(new JsonSerializerSettings
    {
        ContractResolver = new UnityContractResolver(),
        Converters = { new StackConverter() },
        ObjectCreationHandling = ObjectCreationHandling.Replace,
        TypeNameHandling = TypeNameHandling.None
    });

    /// <summary>A relative path is taken under Application.persistentDataPath.</summary>
    internal static string FullPath(string path)
    {
        return Path.Combine(UnityEngine.Application.persistentDataPath, path);
    }

    public static bool Exists(string path)
    {
        return File.Exists(FullPath(path));
    }

    public static void Delete(string path)
    {
        File.Delete(FullPath(path));
    }
}

/// <summary>Reads a save file's values back in the order they were written.</summary>
public class ES2Reader : IDisposable
{
    private JArray values_;
    private int next_;

    public static ES2Reader Create(string path)
    {
        ES2Reader reader = new ES2Reader();
        reader.values_ = JArray.Parse(File.ReadAllText(ES2.FullPath(path)));
        return reader;
    }

    public T Read<T>()
    {
        if (next_ >= values_.Count)
        {
            throw new EndOfStreamException("No more values to read in the save file");
        }
        return values_[next_++].ToObject<T>(ES2.serializer_);
    }

    public void Dispose()
    {
    }
}

/// <summary>Collects values in order; Save writes them to the file, which it creates or replaces.</summary>
public class ES2Writer : IDisposable
{
    private string path_;
    private JArray values_ = new JArray();

    public static ES2Writer Create(string path)
    {
        ES2Writer writer = new ES2Writer();
        writer.path_ = ES2.FullPath(path);
        return writer;
    }

    public void Write<T>(T value)
    {
        values_.Add(value == null ? JValue.CreateNull() : JToken.FromObject(value, ES2.serializer_));
    }

    public void Save(bool checkForOverwrite)
    {
        File.WriteAllText(path_, values_.ToString(Formatting.None));
    }

    public void Dispose()
    {
    }
}
