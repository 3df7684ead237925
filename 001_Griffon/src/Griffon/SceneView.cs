/*
 * Draws one camera's view of its scene. Opaque objects go first, with depth writes on. Transparent
 * ones follow, sorted far to near, with blending and read-only depth. DrawObjet picks the avatar
 * path, the shadowed path or the plain draw for each object. Building a view adds it to
 * d6.SceneViewSet.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Griffon
{
    public class SceneView
    {
        public string nom;
        internal bool visible = true;
        internal Camera3D camera3D;
        internal SceneGraph scenegraph;

        //rempli par les ShadowMap de la vue
        internal List<ShadowMap> ShadowSet = new List<ShadowMap>();
        internal Texture2D shadowMapDepth;
        internal Texture2D shadowMapColor;
        internal Matrix shadowViewProj;

        public SceneView(Camera3D camera)
        {
            camera3D = camera;
            scenegraph = camera.scenegraph;
            d6.SceneViewSet.Add(this);
        }

        internal void Draw()
        {
            GraphicsDevice device = d6.GraphicsDevice;

            //la premiere vue efface le rendu, les suivantes seulement la profondeur
            device.Clear(d6.SceneViewSet[0] == this ? ClearOptions.Target | ClearOptions.DepthBuffer : ClearOptions.DepthBuffer, Color.Black, 1f, 0);
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;

            for (int i = 0; i < scenegraph.Set3D.Count; i++)
            {
                SceneObjet3D item = scenegraph.Set3D[i];
                // Objects flagged d6Transparent are skipped here, because the pass below draws
                // transparent objects from alpha3DSet instead.
                if (item.visible && !item.d6Transparent)
                    DrawObjet(item);
            }

            //objets transparents en dernier, du plus loin au plus proche
            if (scenegraph.alpha3DSet.Count > 0)
            {
                // The comparer reads the camera position from the shared d6.alphaCameraPosition,
                // so it must be set before sorting. Each view overwrites it with its own camera.
                d6.alphaCameraPosition = camera3D.position;
                scenegraph.alpha3DSet.Sort(d6.alphaCameraComparer);

                device.BlendState = BlendState.NonPremultiplied;
                // DepthRead tests against the opaque depth but writes none. Overlapping
                // transparent objects therefore depend on the far-to-near order to blend
                // correctly.
                device.DepthStencilState = DepthStencilState.DepthRead;
                for (int i = 0; i < scenegraph.alpha3DSet.Count; i++)
                {
                    SceneObjet3D item = scenegraph.alpha3DSet[i];
                    if (item.visible)
                        DrawObjet(item);
                }
                // Restores the opaque states for whatever is drawn after this view.
                device.BlendState = BlendState.Opaque;
                device.DepthStencilState = DepthStencilState.Default;
            }
        }

        private void DrawObjet(SceneObjet3D item)
        {
            // The shadowed draw needs all of these: a shadow depth texture, an object that
            // receives shadows, no custom draw, one of the three listed shader modes, and a
            // technique not starting with NoLighting. Any other object uses the plain Draw.
            if (item.isAvatar)
                item.DrawAvatar(camera3D.projection, camera3D.view, false, camera3D);
            else if (shadowMapDepth != null && item.shadowReceive && item.customDraw == null
                && (item.shaderMode == ShaderMode.Skinned || item.shaderMode == ShaderMode.Static || item.shaderMode == ShaderMode.Interior)
                && !item.shaderTechnique.StartsWith("NoLighting")) //les techniques sans eclairage ne recoivent pas d'ombre
                item.DrawWithShadow(camera3D, shadowViewProj, shadowMapDepth, shadowMapColor);
            else
                item.Draw(camera3D.projection, camera3D.view, false, camera3D);
        }
    }
}
