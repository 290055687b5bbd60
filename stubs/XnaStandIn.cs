// Stand-in for the XNA Framework 3.1 and its Content Pipeline, which can't be had here: only the
// members that this project calls. No effect compiler runs here, so an effect's code is its source
// as UTF-8, and ContentWriter and ContentReader do the content serializer's work in its plainest form.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;

namespace Microsoft.Xna.Framework
{
    public enum TargetPlatform { Windows }

    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public static class MathHelper
    {
        public static float ToRadians(float degrees)
        {
            return (float)(degrees * Math.PI / 180.0);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public enum CompilerOptions { None }

    public struct CompilerMacro { }

    public abstract class CompilerIncludeHandler { }

    public class CompiledEffect
    {
        private readonly byte[] effectCode;

        internal CompiledEffect(byte[] effectCode)
        {
            this.effectCode = effectCode;
        }

        public byte[] GetEffectCode()
        {
            return effectCode;
        }
    }

    public class Effect
    {
        public static CompiledEffect CompileEffectFromSource(string effectFileSource, CompilerMacro[] preprocessorDefines,
            CompilerIncludeHandler includeHandler, CompilerOptions options, TargetPlatform platform)
        {
            // The defines, include handler, options and platform are ignored here, whereas XNA's
            // CompileEffectFromSource compiles the HLSL source with them into effect bytecode.
            return new CompiledEffect(Encoding.UTF8.GetBytes(effectFileSource));
        }
    }
}

namespace Microsoft.Xna.Framework.Content.Pipeline
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentImporterAttribute : Attribute
    {
        public string[] FileExtensions;
        public string DisplayName { get; set; }

        public ContentImporterAttribute(params string[] fileExtensions)
        {
            FileExtensions = fileExtensions;
        }
    }

    public class ContentImporterContext { }

    public abstract class ContentImporter<T>
    {
        public abstract T Import(string filename, ContentImporterContext context);
    }
}

namespace Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeWriterAttribute : Attribute { }

    public abstract class ContentTypeWriter
    {
        public abstract string GetRuntimeReader(TargetPlatform targetPlatform);

        internal abstract void WriteObject(ContentWriter output, object value);
    }

    public abstract class ContentTypeWriter<T> : ContentTypeWriter
    {
        protected abstract void Write(ContentWriter output, T value);

        internal override void WriteObject(ContentWriter output, object value)
        {
            Write(output, (T)value);
        }
    }

    /// <summary>
    /// Writes a List as its count and items, a byte[] as its length and bytes, and any other object
    /// as the name of its runtime reader followed by what its [ContentTypeWriter] writes.
    /// </summary>
    public class ContentWriter : BinaryWriter
    {
        public ContentWriter(Stream output) : base(output) { }

        public void Write(Vector2 value)
        {
            Write(value.X);
            Write(value.Y);
        }

        public void WriteObject<T>(T value)
        {
            // XNA gives lists and arrays a reader index like any other object; here they get no
            // reader name before them.
            if (value is byte[] bytes)
            {
                Write(bytes.Length);
                Write(bytes);
            }
            else if (value is IList list)
            {
                Write(list.Count);
                foreach (object item in list)
                    WriteObject(item);
            }
            else
            {
                // A null value throws at GetType here; XNA's ContentWriter.WriteObject accepts
                // null and writes it as reader index zero.
                ContentTypeWriter writer = FindWriter(value.GetType());
                // XNA writes an index into a table of type readers kept at the file's start; this
                // writes the reader's name before every object.
                Write(writer.GetRuntimeReader(TargetPlatform.Windows));
                writer.WriteObject(this, value);
            }
        }

        // Writers live in the assemblies that reference this one.
        private static ContentTypeWriter FindWriter(Type type)
        {
            string self = typeof(ContentWriter).Assembly.GetName().Name;
            Type wanted = typeof(ContentTypeWriter<>).MakeGenericType(type);
            Type writer = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(n => n.Name == self))
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => !t.IsAbstract && t.IsDefined(typeof(ContentTypeWriterAttribute), false)
                    && wanted.IsAssignableFrom(t));
            if (writer == null)
                throw new InvalidOperationException("No ContentTypeWriter for " + type.FullName + ".");
            return (ContentTypeWriter)Activator.CreateInstance(writer);
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public abstract class ContentTypeReader
    {
        internal abstract object ReadObject(ContentReader input);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected abstract T Read(ContentReader input, T existingInstance);

        internal override object ReadObject(ContentReader input)
        {
            return Read(input, default(T));
        }
    }

    /// <summary>
    /// Reads back what ContentWriter writes, creating each object's reader from the name before it.
    /// </summary>
    public class ContentReader : BinaryReader
    {
        public ContentReader(Stream input) : base(input) { }

        public Vector2 ReadVector2()
        {
            return new Vector2(ReadSingle(), ReadSingle());
        }

        public T ReadObject<T>()
        {
            return (T)ReadObject(typeof(T));
        }

        private object ReadObject(Type type)
        {
            if (type == typeof(byte[]))
                return ReadBytes(ReadInt32());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                for (int count = ReadInt32(); count > 0; count--)
                    list.Add(ReadObject(type.GetGenericArguments()[0]));
                return list;
            }
            ContentTypeReader reader = (ContentTypeReader)Activator.CreateInstance(Type.GetType(ReadString(), true));
            return reader.ReadObject(this);
        }
    }
}
