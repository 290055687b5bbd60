using Microsoft.Xna.Framework;

namespace XNAQ3Lib.Q3BSP
{
    /// <summary>
    /// One stage of a material: a texture and its texture coordinate modifiers.
    /// </summary>
    public class Q3BSPMaterialStage
    {
        public string TextureFilename = "";
        public Vector2 Scale = new Vector2(1.0f, 1.0f);
        public Vector2 Scroll;
        public float Rotation;
        public bool IsLightmapStage;

        // Names that the generated effect declares for this stage.
        public string stageName, samplerName, textureName, tcModName, inputName;

        /// <summary>
        /// Sets the effect names from the stage number, so that they stay distinct within one effect.
        /// </summary>
        public void InitializeEffectNames(int stageNumber)
        {
            stageName = "stage" + stageNumber;
            samplerName = stageName + "Sampler";
            textureName = stageName + "Texture";
            tcModName = stageName + "TcMod";
            inputName = stageName + "Input";
        }
    }
}
