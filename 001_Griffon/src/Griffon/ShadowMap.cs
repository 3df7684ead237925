using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Griffon
{
    //This class describe a shadowmap object
    //you can create multiple instance and it will only changed the areas covered by the objects added to it
    public class ShadowMap
    {
        //Size of the shadowmap size in pixel, must be sqare
        internal readonly int shadowMapWidthHeight = 2000;

        internal SceneView sceneview;

        internal RenderTarget2D shadowRenderDepth;
        internal RenderTarget2D shadowRenderColor;

        internal Rectangle ShadowRectangle;

        //used to store sphere for performance(not need to be recalculate each frames)
        private Boolean initSphere;
        private float sphereDistance;
        internal BoundingSphere sphereView;

        //All lighting component use the same frustum for this pass, so I cache the view frustum here too
        internal BoundingFrustum lightFrustum = new BoundingFrustum(Matrix.Identity);

        //Light (directionnal) position
        internal Vector3 lightPosition = new Vector3(0, 70, 100);

        //Light (directionnal) target
        internal Vector3 lightForward = Vector3.Forward;

        //Light (directionnal) direction
        internal Vector3 lightDirection = Vector3.Down;
        internal Matrix lightView = Matrix.Identity;

        //Light (directionnal) projection matrix
        internal Matrix lightProjection = Matrix.Identity;

        //Light (directionnal) view projection matrix
        internal Matrix lightViewProj = Matrix.Identity;

        //Create the shadow process for the given sceneview
        public ShadowMap(SceneView view)
        {
            init(view);
        }
        //Create the shadow process for the given sceneview
        //and an custom resolution size
        public ShadowMap(SceneView view, int resolution)
        {
            // A readonly field may still be set here. It must come before init because the targets
            // and the filter Size use it.
            shadowMapWidthHeight = resolution;
            init(view);
        }

        private void init(SceneView view)
        {
            // init also adds this map to view.ShadowSet and writes its resolution into the shared
            // d6.ShadowFilterEffect, so the last created instance sets Size for all.
            sceneview = view;

            //Init buffer
            shadowRenderDepth = new RenderTarget2D(d6.GraphicsDevice, shadowMapWidthHeight, shadowMapWidthHeight, false, SurfaceFormat.HalfSingle, DepthFormat.Depth16);
            // The depth pass needs HalfSingle with a depth buffer. The blurred result goes into
            // Bgr565 with no depth buffer. At 2000 each target holds 4,000,000 texels.
            shadowRenderColor = new RenderTarget2D(d6.GraphicsDevice, shadowMapWidthHeight, shadowMapWidthHeight, false, SurfaceFormat.Bgr565, DepthFormat.None);

            //Used to draw the buffer to the renderer target via sprite
            ShadowRectangle = new Rectangle(0, 0, shadowMapWidthHeight, shadowMapWidthHeight);

            //Atach to scene to draw it later
            sceneview.ShadowSet.Add(this);

            //Set the variable of the postprocessing for the shadowmap
            d6.ShadowFilterEffect.Parameters["Size"].SetValue(shadowMapWidthHeight);
        }

        //Handles the Draw order
        //Must be draw before the main renderer(GameLogic)
        public void Draw()
        {
            //First update the frustum, create ViewProj matrix and
            //Load it in the shader
            UpdateLightViewProjectionMatrix();

            // Shadow casters must write depth with opaque blending whatever state earlier draws
            // left behind.
            d6.GraphicsDevice.BlendState = BlendState.Opaque;
            d6.GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            //=============First pass : Build the ShadowMap buffer===================

            //Set the rendertarget to it
            d6.GraphicsDevice.SetRenderTarget(shadowRenderDepth);
            //Clear the targetrender, the non changed pixel stay white(value 1.0f, as the maximum distance)
            //Only the parts where the zfar is closest to the camera than this value will change the color
            d6.GraphicsDevice.Clear(Color.White);

            //Now we draw only objects that cast shadow
            //Note : we have the whole lightViewProj matrix(projection in clipspace/NDC), we don't have to use each matrices separetly here
            foreach (SceneObjet3D item in sceneview.scenegraph.Set3D)
            {
                // Hidden objects cast no shadow even when shadowEmit is set.
                if(item.shadowEmit && item.visible)
                    item.DrawEmitShadow(lightViewProj, lightFrustum);
            }

            //=============Second pass : blur it===================

            d6.GraphicsDevice.SetRenderTarget(shadowRenderColor);

            //Blur the depth into the color rendertarget
            d6.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque, SamplerState.PointClamp, null, null, d6.ShadowFilterEffect);
            // Drawing the depth target through ShadowFilterEffect produces the blur. PointClamp
            // hands the filter raw, unfiltered texels.
            d6.SpriteBatch.Draw(shadowRenderDepth, ShadowRectangle, Color.White);
            d6.SpriteBatch.End();

            //=============Now the the shadowmaps is in shadowRenderColor, we must apply it to the scene===================

            //allow the sceneview to use the renderTarget as Shadowmap
            d6.GraphicsDevice.SetRenderTarget(null);
            // The target is unbound first so these textures can be sampled. With several
            // ShadowMaps, the last one drawn is what sceneview keeps.
            sceneview.shadowMapDepth = shadowRenderDepth;
            sceneview.shadowMapColor = shadowRenderColor;
            sceneview.shadowViewProj = lightViewProj;
        }


        //Updated each frames, used for ViewProjMatrix then used by the Clippmaps in the sceneview
        //Google texel alliging to understand this
        private void UpdateLightViewProjectionMatrix()
        {
            // Radius and distance are taken once from the first frame's frustumCloseBound. Later
            // changes to that bound are not picked up.
            if (!initSphere)
            {
                sphereView = BoundingSphere.CreateFromPoints(sceneview.camera3D.frustumCloseBound.GetCorners());
                sphereDistance = Vector3.Distance(sphereView.Center, sceneview.camera3D.position);
                initSphere = true;
            }

            // Puts the centre sphereDistance units from the camera along the direction towards
            // cible.
            sphereView.Center = sceneview.camera3D.position - Vector3.Normalize(sceneview.camera3D.position - sceneview.camera3D.cible) * sphereDistance;
            // The light direction is fixed here. Y dominates, so the light points mostly downward.
            Vector3 lightDir = Vector3.Normalize(new Vector3(-0.3f, -1, 0.5f));
            // The light sits one radius back from the centre, against the light direction.
            Vector3 position = sphereView.Center - (lightDir * sphereView.Radius);

            // Forward serves as up because it is never parallel to this mostly downward view.
            lightView = Matrix.CreateLookAt(position, sphereView.Center, Vector3.Forward);
            // Radius 50 gives a 60 by 60 box with near 1 and far 100.
            lightProjection = Matrix.CreateOrthographic(sphereView.Radius * 1.2f, sphereView.Radius * 1.2f, 1.0f, sphereView.Radius * 2.0f);
            lightViewProj = lightView * lightProjection;

            //texel alligning, this prevent the edges of the shadows to flicker
            Vector3 shadowOrigin = Vector3.Zero;
            shadowOrigin = Vector3.Transform(shadowOrigin, lightViewProj);
            // Clip space spans 2 units across the map, so half the resolution converts to texels.
            // The division is integer, so 2001 gives 1000.
            shadowOrigin *= (float)(shadowMapWidthHeight / 2); // shadowmapsize refer to the shadowmap resolution for the less edge flickering. 
            Vector2 roundedOrigin = new Vector2((float)Math.Round(shadowOrigin.X), (float)Math.Round(shadowOrigin.Y));
            // The offset is at most half a texel. Shifting by it lands the world origin on a texel
            // boundary, so camera moves shift shadows by whole texels.
            Vector2 rounding = roundedOrigin - new Vector2(shadowOrigin.X, shadowOrigin.Y);
            rounding /= (float)(shadowMapWidthHeight / 2);

            Matrix roundMatrix = Matrix.CreateTranslation(new Vector3(rounding.X, rounding.Y, 0));
            lightViewProj *= roundMatrix;

            //cache the frustum for later use
            lightFrustum.Matrix = lightViewProj;
        }
    }
}
