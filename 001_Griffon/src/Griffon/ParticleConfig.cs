#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Runtime.InteropServices;
#endregion

namespace Griffon
{
   // Structures des particules
   // pour les graphismes sur le pc.
   [StructLayout(LayoutKind.Sequential)]
    internal struct ParticleVertex
    {
        // Taille d'une structure pour
        // ajuster la mémoire.
        public const int SizeInBytes = 36;

        // Coin de la particule.
        public Microsoft.Xna.Framework.Graphics.PackedVector.Short2 Corner;

        // Position de la particule.
        public Vector3 Position;
        // Veloctié de la particule.
        public Vector3 Velocity;
        // Couleur random.
        public Color Random;
        // Temps depuis que la particule a été émise.
        public float Time;

        // Dit à profile comment notre format de vertex est structuré
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration(new[]
        {
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4 , VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)});

    }

    // Paramètres qui décrivent la façon
    // dont un effect de particules se comporte
    public class ParticleConfig
    {
        // Effect pour gerer les scripts.
        public Effect particleEffect;
        // Se charge lorsque InitEffect est appellé.
        internal bool initialized;

        public String TextureName;      // Devient la texture du référent
        public TimeSpan Duration = TimeSpan.FromSeconds(1); // Temps de vieillesse des particules
        public float DurationRandomness; // % de la durée random.
        public Vector3 Gravity = Vector3.Zero; // accélération
        public float EndVelocity = 1; // Terminaison de la vitesse
        public Color MinColor = Color.White;    // Couleur min
        public Color MaxColor = Color.White;    // Couleur Max
        public float MinStartSize = 100.0f; // intervalle random pour l'élémet de début de sprite.
        public float MaxStartSize = 100.0f; // intervalle random pour l'élémet de début de sprite.
        public float MinEndSize = 100.0f; // intervalle random pour l'élémet de fin de sprite.
        public float MaxEndSize = 100.0f; // intervalle random pour l'élémet de fin de sprite.

        // vitesse de rotation min et max
        public float MinRotateSpeed;
        public float MaxRotateSpeed;

        // Mode d'affichage des particules.
        public GlowMode glowMode;

        /// <summary>
        /// The defaults of glowAlpha, alphaAdd and alphaIntensity reach the effect only when their
        /// setters run. InitEffect does not send them.
        /// </summary>
        private float d6GlowAlpha = 0.9f; // Valeur de la transparence.

        private float d6AlphaAdd = 0.0f; // Valeur de la transparence.

        public float alphaAdd
        {
            get { return d6AlphaAdd; }
            // Writes straight to the effect, which the constructor has already created.
            set { d6AlphaAdd = value; particleEffect.Parameters["AlphaAdd"].SetValue(value); }
        }

        public float glowAlpha
        {
            get { return d6GlowAlpha; }
            set { d6GlowAlpha = value; particleEffect.Parameters["GlowAlpha"].SetValue(value); }
        }

        private float d6AlphaIntensity = 1.0f;
        public float alphaIntensity
        {
            get { return d6AlphaIntensity; }
            set { d6AlphaIntensity = value; particleEffect.Parameters["AlphaIntensity"].SetValue(value); }
        }

        public ParticleConfig(Microsoft.Xna.Framework.Content.ContentManager Content)
        {
            // Cloned so each config owns its parameters. The ContentManager returns one shared
            // instance per asset name.
            particleEffect = Content.Load<Microsoft.Xna.Framework.Graphics.Effect>("Shaders/ParticleEffect").Clone();
        }
        // Charge une instance de l'effet des particules.
        public void InitEffect()
        {
            // Runs once. Field changes made after the first call are not sent to the effect.
            if (initialized)
                return;
            initialized = true;

            // On set le mode
            Microsoft.Xna.Framework.Graphics.EffectParameterCollection parameters = particleEffect.Parameters;
            // Any other glowMode value leaves the effect's current technique in place.
            if (glowMode == Griffon.GlowMode.partialGlow)
            particleEffect.CurrentTechnique = particleEffect.Techniques["Particles"];
            if (glowMode == Griffon.GlowMode.noGlow)
                particleEffect.CurrentTechnique = particleEffect.Techniques["NoGlow"];
            if (glowMode == Griffon.GlowMode.fullGlow)
                particleEffect.CurrentTechnique = particleEffect.Techniques["FullGlow"];

            // On met ces valeurs dans l'effect de la particule. pour lui dire quoi faire.
            parameters["Duration"].SetValue((float)Duration.TotalSeconds);
            // The TimeSpan is sent as float seconds, so 1.5 s becomes 1.5f.
            parameters["DurationRandomness"].SetValue(DurationRandomness);
            parameters["Gravity"].SetValue(Gravity);
            parameters["EndVelocity"].SetValue(EndVelocity);
            parameters["MinColor"].SetValue(MinColor.ToVector4());
            parameters["MaxColor"].SetValue(MaxColor.ToVector4());
            // Each min/max pair is packed into a Vector2 as (min, max).
            parameters["RotateSpeed"].SetValue(new Vector2(MinRotateSpeed, MaxRotateSpeed));
            parameters["StartSize"].SetValue(new Vector2(MinStartSize, MaxStartSize));
            parameters["EndSize"].SetValue(new Vector2(MinEndSize, MaxEndSize));
        }
    } 
}
