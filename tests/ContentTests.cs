/*
 * Round-trips every material imported from the sample shader text through one ContentWriter and
 * ContentReader on a shared stream, checking that each comes back equivalent and in the same
 * order, and that reading stops exactly at the stream's end.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Content.Pipeline.Serialization.Compiler;
using XNAQ3Lib.Q3BSP;
using Xunit;

public class ContentTests
{
    [Fact]
    public void MaterialsReadBackAsWritten()
    {
        Dictionary<string, Q3BSPMaterial> shaders = ShaderContentImporterTests.Import(ShaderContentImporterTests.Sample, out _);

        MemoryStream stream = new MemoryStream();
        ContentWriter output = new ContentWriter(stream);
        foreach (Q3BSPMaterial material in shaders.Values)
            output.WriteObject(material);
        // Writing leaves the position at the end, where the first read would fail, so the stream
        // is rewound first.
        stream.Position = 0;

        ContentReader input = new ContentReader(stream);
        foreach (Q3BSPMaterial material in shaders.Values)
            Assert.Equivalent(material, input.ReadObject<Q3BSPMaterial>(), true);
        Assert.Equal(stream.Length, stream.Position);
    }
}
