// Stand-in for XNA's GamerServices (Xbox Live / avatars), not available in MonoGame.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarAnimationPreset
    {
        Stand0 = 0,
    }

    public enum AvatarRendererState
    {
        Unavailable = 0,
        Ready = 1,
    }

    public struct AvatarExpression
    {
    }

    public struct AvatarKeyFrame
    {
        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    // No avatar can be fetched here: every description is invalid
    public class AvatarDescription
    {
        private AvatarDescription()
        {
        }

        public bool IsValid { get { return false; } }

        public static AvatarDescription CreateRandom()
        {
            return new AvatarDescription();
        }

        /// <summary>
        /// The gamer is ignored, and the callback runs at once on the calling thread with an
        /// already completed result. XNA fetches the description asynchronously instead.
        /// </summary>
        public static IAsyncResult BeginGetFromGamer(Gamer gamer, AsyncCallback callback, object state)
        {
            IAsyncResult result = Task.CompletedTask;
            if (callback != null)
                callback(result);
            return result;
        }

        public static AvatarDescription EndGetFromGamer(IAsyncResult result)
        {
            return new AvatarDescription();
        }
    }

    // Never becomes Ready, draws nothing
    public class AvatarRenderer
    {
        public AvatarRenderer(AvatarDescription description)
        {
        }

        public AvatarRendererState State { get { return AvatarRendererState.Unavailable; } }
        public IList<Matrix> BindPose { get { return Array.Empty<Matrix>(); } }
        public IList<int> ParentBones { get { return Array.Empty<int>(); } }
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
        public Vector3 AmbientLightColor { get; set; }
        public Vector3 LightColor { get; set; }
        public Vector3 LightDirection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
        }

        public void Dispose()
        {
        }
    }
}
