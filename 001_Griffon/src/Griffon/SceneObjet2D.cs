using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Griffon
{
    /// <summary>
    /// Classe objet 2D
    /// </summary>
    public class SceneObjet2D : BaseObjet, IDeletable
    {
        private bool d6Immortal;
        internal ContentManager Content;
        internal bool customContent;

        private GUI d6gui;

        internal string imagePath;

        #region Public
        /// <summary>
        /// Image du sprite 2D
        /// </summary>
        public Texture2D imageTexture;

        /// <summary>
        /// Centre du sprite 2D<br/>
        /// Valeur par défaut : la moitié des dimensions de l'image
        /// </summary>
        public Vector2 center;

        /// <summary>
        /// Listes d'appartenances de l'objet
        /// </summary>
        public List<List<SceneObjet2D>> listSet = new List<List<SceneObjet2D>>();

        /// <summary>
        /// Profondeur du Sprite
        /// </summary>
        public float layerDepth;
        /// <summary>
        /// Retourne le sprite
        /// </summary>
        public SpriteEffects flip;
        /// <summary>
        /// La teinte du sprite, sépia, etc
        /// </summary>
        public Color teinte = Color.White;

        /// <summary>
        /// Afficher le rectangle de collision
        /// </summary>
        public bool rectangleON = false;
        #endregion
        /// <summary>
        /// Rectangle 2D de collision
        /// </summary>
        internal Rectangle rectangle = new Rectangle(0, 0, 50, 50);

        /// <summary>
        /// Précédent point du sprite
        /// </summary>
        public Vector2 oldPosition;

        /// <summary>
        /// Echelle de zoom du sprite
        /// </summary>
        public Vector2 scale = Vector2.One;
        internal Vector2 size = Vector2.One;

        internal Vector2 d6Position = Vector2.Zero;
        internal float rotationRad = 0;

        /// <summary>
        /// Objet vivant ?
        /// </summary>
        public bool alive = true;
        /// <summary>
        /// Visible ?
        /// </summary>
        public bool visible = true;

        /// <summary>
        /// Velocité courrante de l'objet 2D
        /// </summary>
        public Vector2 velocity = Vector2.Zero;
        /// <summary>
        /// Velocité que l'objet doit atteindre de sa velocité courrante
        /// </summary>
        public Vector2 velocityTo = Vector2.Zero;
        /// <summary>
        /// Velocité de rotation de l'objet
        /// </summary>
        public Vector2 velocityAngular = Vector2.Zero;
        /// <summary>
        /// Velocité avancée de l'objet
        /// </summary>
        public Vector2 velocityForward = Vector2.Zero;
        /// <summary>
        /// Velocité de déplacement de l'objet vers un point
        /// </summary>
        public Vector2 velocityMoveto = Vector2.Zero;
        internal Vector2 totalVelocity = Vector2.Zero;

        #region MoveTo
        internal bool moveToOn = false;
        internal Vector2 moveToCible = Vector2.Zero;
        #endregion
        #region FadeAlpha
        internal bool fadeAlphaOn = false;
        internal bool fadeIN;
        internal int fadeAlphaCible;
        internal float fadeAlphaSpeed;
        /// <summary>
        /// Fonction déclenchée à la fin d'un FadeAlpha
        /// </summary>
        public voidMod onFadeAlphaCallback;
        /// <summary>
        /// Fonction déclenchée à la fin d'un FadeAlpha
        /// </summary>
        public voidModMapLoad onFadeAlphaLoadCallback;
        /// <summary>
        /// Scene du callback
        /// </summary>
        public SceneGraph loadscene = null;
        /// <summary>
        /// Map du callback
        /// </summary>
        public Map loadmap = null;
        #endregion
        /// <summary>
        /// GUI Parent de l'objet 2D
        /// </summary>
        public GUI gui
        {
            get { return d6gui; }
            set
            {
                // Assigning a GUI copies its immortal flag and its custom content manager, and
                // adds the object to list2D once. Assigning null leaves the old GUI's list, drops
                // immortality only if that GUI was immortal, and falls back to d6.Content2D.
                if (value != null)
                {
                    d6gui = value;
                    if (value.customContent)
                    {
                        ContentCustom = d6gui.Content;
                    }
                    immortal = value.immortal;
                    if (!value.list2D.Contains(this))
                    {
                        value.list2D.Add(this);
                    }
                }
                else
                {
                    if (d6gui != null)
                    {
                        if (d6gui.list2D.Contains(this))
                        {
                            d6gui.list2D.Remove(this);
                        }
                        if (d6gui.immortal)
                        {
                            immortal = false;
                        }
                    }
                    d6gui = null;
                    ContentCustom = null;
                }
            }
        }
        /// <summary>
        /// Text affiché sur le 2D.
        /// </summary>
        public bool textON;
        /// <summary>
        /// Text affiché sur le 2D.
        /// </summary>
        public string text;
        /// <summary>
        /// StringBuilder affiché sur le 2D.
        /// </summary>
        public System.Text.StringBuilder textBuild;
        /// <summary>
        /// Indique si l'objet est en full screen
        /// </summary>
        public bool fullscreen;
        /// <summary>
        /// Set la position depuis un repère 2D Torque (-320;320 -240;240). <i>Le 0 est au centre de l'écran</i>
        /// </summary>
        public bool fromtorque
        {
            set 
            { 
                if(value)
                {
                    // Setting true shifts the position once per assignment; setting false does
                    // nothing.
                    torquePositionsConvert();
                }
            }
        }
        /// <summary>
        /// Objet immortel ? Non supprimable, cleanup seul
        /// </summary>
        public bool immortal
        {
            get
            {
                return d6Immortal;
            }
            set
            {
                d6Immortal = value;
            }
        }
        /// <summary>
        /// ContentManager pour les scène custom (atlas par ex)
        /// </summary>
        public ContentManager ContentCustom
        {
            get
            {
                return Content;
            }
            set
            {
                // Null returns the object to the shared d6.Content2D.
                if (value != null)
                {
                    Content = value;
                    customContent = true;
                }
                else
                {
                    Content = d6.Content2D;
                    customContent = false;
                }
            }
        }
        /// <summary>
        /// Nom de la texture
        /// </summary>
        public string image
        {
            get 
            {
                return imagePath;
            }
            set
            {
                // Content must be set. Loading resets center and the collision rectangle to the
                // texture size, so any sizeX or sizeY set earlier is overwritten. center uses
                // integer halves: a 65x33 image gives (32, 16).
                imageTexture = Content.Load<Texture2D>(value);
                imagePath = value;

                center = new Vector2(imageTexture.Width / 2, imageTexture.Height / 2);

                rectangle.Width = imageTexture.Width;
                rectangle.Height = imageTexture.Height;
            }
        }
        /// <summary>
        /// Dimension X du sprite 2D, avec applications des scale
        /// </summary>
        public int sizeX
        {
            get
            {
                return rectangle.Width;
            }
            set
            {
                // This requires an image. size keeps the ratio to the texture: 100 on a
                // 50-pixel-wide image gives 2.
                size.X = (float)value / imageTexture.Width;
                rectangle.Width = value;
            }
        }
        /// <summary>
        /// Dimension Y du sprite 2D, avec applications des scale
        /// </summary>
        public int sizeY
        {
            get
            {
                return rectangle.Height;
            }
            set
            {
                size.Y = (float)value / imageTexture.Height;
                rectangle.Height = value;
            }
        }
        /// <summary>
        /// Dimension X de l'image
        /// </summary>
        public int imageSizeX
        {
            get
            {
                return imageTexture.Width;
            }
        }
        /// <summary>
        /// Dimension Y de l'image
        /// </summary>
        public int imageSizeY
        {
            get
            {
                return imageTexture.Height;
            }
        }
        #region Position
        /// <summary>
        /// Position 2D du sprite
        /// </summary>
        public Vector2 position
        {
            get
            {
                return d6Position;
            }
            set
            {
                d6Position = value;
                // The rectangle takes the truncated position (10.7 gives 10), while Update rounds
                // up with Ceiling (10.2 gives 11).
                rectangle.X = (int)positionX;
                rectangle.Y = (int)positionY;
            }
        }
        /// <summary>
        /// Position en X du sprite 2D
        /// </summary>
        public virtual float positionX
        {
            get
            {
                return position.X;
            }
            set
            {
                d6Position.X = value;
                rectangle.X = (int)positionX;
            }
        }
        /// <summary>
        /// Position en Y du sprite 2D
        /// </summary>
        public virtual float positionY
        {
            get
            {
                return position.Y;
            }
            set
            {
                d6Position.Y = value;
                rectangle.Y = (int)positionY;
            }
        }
        #endregion
        /// <summary>
        /// Rotation en degrés 2D du sprite
        /// </summary>
        public float rotation
        {
            get
            {
                return MathHelper.ToDegrees(rotationRad);
            }
            set
            {
                rotationRad = MathHelper.ToRadians(value);
            }
        }
        /// <summary>
        /// Initialise un nouvel objet 2D
        /// </summary>
        public SceneObjet2D()
        {
            // Every 2D object registers itself in d6.Set2D and d6.SetClear2D on construction, and
            // DeleteRefs removes it from Set2D only. It starts with d6.Content2D as its content
            // manager.
            Content = d6.Content2D;
            d6.Set2D.Add(this);
            d6.SetClear2D.Add(this);
        }
        #region List
        /// <summary>
        /// Ajoute l'objet à une liste
        /// </summary>
        public void AddtoList(List<SceneObjet2D> list)
        {
            // Membership is recorded on both sides so DeleteRefs can remove the object from every
            // list; repeated calls add nothing.
            if (!list.Contains(this))
            {
                list.Add(this);
            }
            if (!listSet.Contains(list))
            {
                listSet.Add(list);
            }
        }
        /// <summary>
        /// Enlève l'objet à une liste
        /// </summary>
        public void RemovefromList(List<SceneObjet2D> list)
        {
            if (list.Contains(this))
            {
                list.Remove(this);
            }
            if (listSet.Contains(list))
            {
                listSet.Remove(list);
            }
        }
        #endregion
        /// <summary>
        /// Change les 2 variables X et Y du point 2D
        /// </summary>
        /// <param name="x">Valeur X 2D</param>
        /// <param name="y">Valeur Y 2D</param>
        public virtual void SetPosition(float x, float y)
        {
            positionX = x;
            positionY = y;
        }
        /// <summary>
        /// Change les 2 variables X et Y défini par une autre méthode de déplacement du point 2D
        /// </summary>
        /// <param name="x">Valeur X 2D</param>
        /// <param name="y">Valeur Y 2D</param>
        internal virtual void SetPositionMove(float x, float y)
        {
            positionX = x;
            positionY = y;
        }
        /// <summary>
        /// Reprend la position depuis un repère 2D Torque (-320;320 -240;240). <i>Le 0 est au centre de l'écran</i>
        /// </summary>
        public void torquePositionsConvert()
        {
            // This shifts from a centre-origin frame: with GuiResX 640, x -320 becomes 0 and 0
            // becomes 320. Each call shifts again, so it must run only once per position.
            positionX += d6.GuiResX / 2;
            positionY += d6.GuiResY / 2;
        }
        /// <summary>
        /// Change les 2 variables X et Y de la velocité 2D
        /// </summary>
        /// <param name="x">Valeur X 2D</param>
        /// <param name="y">Valeur Y 2D</param>
        public virtual void SetVelocity(float x, float y)
        {
            velocity.X = x;
            velocity.Y = y;
        }
        /// <summary>
        /// Définie la velocité de l'objet à atteindre en fonction d'un angle et d'une vitesse
        /// </summary>
        /// <param name="angle">Angle 2D</param>
        /// <param name="vitesse">Vitesse à atteindre</param>
        public void VelocityTo(float angle, float vitesse)
        {
            if (vitesse == 0)
            {
                velocityTo = Vector2.Zero;
                return;
            }
            // The angle is in degrees from +X: angle 90 with vitesse 3 gives about (0, 3). A zero
            // speed clears the velocity.
            velocityTo = new Vector2((float)Math.Cos(MathHelper.ToRadians(angle)), (float)Math.Sin(MathHelper.ToRadians(angle))) * vitesse;
        }
        /// <summary>
        /// Donne l'angle par rapport à la position 2D donnée
        /// </summary>
        /// <param name="target">Position à atteindre</param>
        /// <returns>L'angle à atteindre en degré</returns>
        public float GetAngleTo(Vector2 target)
        {
            var dx = target.X - position.X;
            var dy = target.Y - position.Y;
            // The result is in degrees from +X towards +Y: a target straight along +Y gives 90.
            return MathHelper.ToDegrees((float)Math.Atan2(dy, dx));
        }
        /// <summary>
        /// Se déplace vers la position donnée à la vitesse spécifiée
        /// </summary>
        /// <param name="cible">Point à atteindre en 2D</param>
        /// <param name="vitesse">Vitesse à atteindre</param>
        public void Moveto(Vector2 cible, float vitesse)
        {
            // A target closer than 0.01, or a zero speed, cancels any running move.
            if (Vector2.Distance(cible, position) < 0.01f) { moveToOn = false; return; }
            if (vitesse == 0)
            {
                moveToOn = false;
                return;
            }
            float angle = GetAngleTo(cible);
            // The direction is fixed now; a target that moves later is not followed.
            velocityMoveto = new Vector2((float)Math.Cos(MathHelper.ToRadians(angle)), (float)Math.Sin(MathHelper.ToRadians(angle))) * vitesse;
            moveToCible = cible;
            moveToOn = true;
        }
        /// <summary>
        /// Change progressivement la couleur Alpha pour obtenir la cible
        /// </summary>
        /// <param name="Time">Temps en ms</param>
        /// <param name="Target">Couleur Alpha ciblée</param>
        /// <param name="callback">Fonction à appeler à la fin du fade</param>
        /// <param name="scene">Scene à charger</param>
        /// <param name="map">Map à charger</param>
        public void FadeAlpha(int Time, int Target, voidModMapLoad callback, SceneGraph scene, Map map)
        {
            // Each overload clears the other kind of callback, so at most one is pending.
            onFadeAlphaCallback = null;
            onFadeAlphaLoadCallback = callback;
            loadscene = scene;
            loadmap = map;

            // Speed is in alpha units per 1000 ms of Time: fading from 255 to 0 over 500 ms gives
            // 510. Time must be non-zero.
            float Speed = (1000f * (Math.Abs((float)teinte.A - (float)Target))) / Time;
            FadeAlphaGo(Speed, Target);
        }
        /// <summary>
        /// Change progressivement la couleur Alpha pour obtenir la cible
        /// </summary>
        /// <param name="Time">Temps en ms</param>
        /// <param name="Target">Couleur Alpha ciblée</param>
        /// <param name="callback">Fonction à appeler à la fin du fade</param>
        public void FadeAlpha(int Time, int Target, voidMod callback)
        {
            loadscene = null;
            loadmap = null;
            onFadeAlphaLoadCallback = null;
            onFadeAlphaCallback = callback;

            float Speed = (1000f * (Math.Abs((float)teinte.A - (float)Target))) / Time;
            FadeAlphaGo(Speed, Target);
        }
        /// <summary>
        /// Change progressivement la couleur Alpha pour obtenir la cible
        /// </summary>
        /// <param name="Time">Temps en ms</param>
        /// <param name="Target">Couleur Alpha ciblée</param>
        public void FadeAlpha(int Time, int Target)
        {
            loadscene = null;
            loadmap = null;
            onFadeAlphaLoadCallback = null;
            onFadeAlphaCallback = null;

            float Speed = (1000f * (Math.Abs((float)teinte.A - (float)Target))) / Time;
            FadeAlphaGo(Speed, Target);
        }
        internal void FadeAlphaGo(float Speed, int Target)
        {
            // The direction is fixed at the start from the current alpha. An equal alpha counts as
            // a fade-out that ends, and fires its callback, on the first update.
            if (teinte.A < Target)
            {
                fadeIN = true;
            }
            else
            {
                fadeIN = false;
            }
            fadeAlphaOn = true;
            fadeAlphaCible = Target;
            fadeAlphaSpeed = Speed;
        }

        internal virtual void Update()
        {
            UpdateVelocity();
            // The fade runs after movement, and the rectangle then takes the rounded-up position.
            UpdateFadeAlpha();

            rectangle.X = (int)Math.Ceiling(positionX);
            rectangle.Y = (int)Math.Ceiling(positionY);
        }
        internal void UpdateVelocity()
        {
            if (velocity != Vector2.Zero)
            {
                // Each velocity source adds its own step in the same update.
                SetPositionMove(d6Position.X + velocity.X * d6.updateTime, d6Position.Y + velocity.Y * d6.updateTime);
            }

            if (velocityTo != Vector2.Zero)
            {
                SetPositionMove(d6Position.X + velocityTo.X * d6.updateTime, d6Position.Y + velocityTo.Y * d6.updateTime);
            }

            if (moveToOn)
            {
                float dist = Vector2.Distance(position, moveToCible);

                // The sprite snaps when the remaining distance is within one step, so the target
                // is never overshot.
                if (dist < velocityMoveto.Length() * d6.updateTime)
                {
                    SetPositionMove(moveToCible.X, moveToCible.Y);
                    moveToOn = false;
                }
                else
                {
                    SetPositionMove(d6Position.X + velocityMoveto.X * d6.updateTime, d6Position.Y + velocityMoveto.Y * d6.updateTime);
                }
            }

            if (velocityForward != Vector2.Zero)
            {
                // velocityForward is in sprite space and turned by rotation: (10, 0) at rotation
                // 90 moves along +Y.
                Vector2 diff = Vector2.Transform(velocityForward * d6.updateTime, Matrix.CreateRotationZ(rotationRad));
                SetPositionMove(d6Position.X + diff.X, d6Position.Y + diff.Y);
            }

            if (rectangleON)
            {
                rectangle.X = (int)positionX;
                rectangle.Y = (int)positionY;
            }
        }
        internal void UpdateFadeAlpha()
        {
            if (fadeAlphaOn)
            {
                if (fadeIN)
                {
                    // Alpha steps up until the next step would reach 255 or the target is reached.
                    // It then lands exactly on the target and fires the callback once.
                    if (teinte.A < fadeAlphaCible && teinte.A + fadeAlphaSpeed * d6.updateTime < 255)
                    {
                        // The step is at least 1 per update, so a slow fade still progresses when
                        // the product rounds down to 0.
                        byte alphak = (byte)(fadeAlphaSpeed * d6.updateTime);
                        if (alphak < 1) { alphak = 1; }
                        teinte.A += alphak;
                    }
                    else
                    {
                        teinte.A = (byte)fadeAlphaCible;
                        fadeAlphaOn = false;
                        FadeAlphaCallbacks();
                    }
                }
                else
                {
                    // This mirrors the fade-in: it stops before reaching 0 or passing the target.
                    if (teinte.A > fadeAlphaCible && teinte.A - fadeAlphaSpeed * d6.updateTime > 0)
                    {
                        byte alphak = (byte)(fadeAlphaSpeed * d6.updateTime);
                        if (alphak < 1) { alphak = 1; }
                        teinte.A -= alphak;
                    }
                    else
                    {
                        teinte.A = (byte)fadeAlphaCible;
                        fadeAlphaOn = false;
                        FadeAlphaCallbacks();
                    }
                }
            }
        }
        internal void FadeAlphaCallbacks()
        {
            // The plain callback takes precedence. Each callback is cleared after its call, so it
            // fires only once.
            if (onFadeAlphaCallback != null)
            {
                onFadeAlphaCallback();
                onFadeAlphaCallback = null;
            }
            else if(onFadeAlphaLoadCallback != null)
            {
                onFadeAlphaLoadCallback(loadscene,loadmap);
                loadscene = null;
                loadmap = null;
                onFadeAlphaLoadCallback = null;
            }
        }
        #region IDeletable
        /// <summary>
        /// Détruit l'objet 2D
        /// </summary>
        public void Delete()
        {
            // An immortal object is only reset and keeps all its list registrations.
            if (immortal)
            {
                ReInit();
            }
            else
            {
                DeleteRefs();
                Cleanup();
            }
        }
        /// <summary>
        /// Enlève l'objet 2D des listes globales
        /// </summary>
        internal override void DeleteRefs()
        {
            // RemovefromList drops listSet[0] each time, so the loop ends once every list has been
            // left.
            while (listSet.Count > 0)
            {
                List<SceneObjet2D> list = listSet[0];
                RemovefromList(list);
            }
            listSet.TrimExcess();

            if (d6.Set2D.Contains(this))
            {
                d6.Set2D.Remove(this);
            }
            base.DeleteRefs();
        }
        internal override void Cleanup()
        {
            // Dropping the callbacks and their scene and map stops a deleted object from
            // triggering a load later.
            loadscene = null;
            loadmap = null;
            onFadeAlphaLoadCallback = null;
            onFadeAlphaCallback = null;

            base.Cleanup();
        }
        #endregion
        internal override void ReInit()
        {
            base.ReInit();
        }
    }
}
