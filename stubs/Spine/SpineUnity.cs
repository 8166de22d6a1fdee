// Stand-in for spine-unity (namespace Spine.Unity): the skeleton components and assets. Nothing is drawn;
// a component's animation state moves on the engine clock from its own Update message.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    public interface ISkeletonComponent
    {
        Skeleton Skeleton { get; }
    }

    /// <summary>A skeleton exported from Spine. None is shipped here: its data starts blank, with blank
    /// animations (0 s) of the names in BlankAnimationNames.</summary>
    public class SkeletonDataAsset : Object
    {
        /// <summary>The stand-in's own: the animation names of the missing art, which the host gives.</summary>
        public static readonly List<string> BlankAnimationNames = new List<string>();

        public float defaultMix = 0.2f;
        SkeletonData data;

        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (data != null) return data;
            data = new SkeletonData();
            foreach (var animationName in BlankAnimationNames) data.FindAnimation(animationName);
            return data;
        }
    }

    public class AtlasAsset : Object
    {
        public Material[] materials = new Material[0];
    }

    public class SkeletonRenderer : MonoBehaviour, ISkeletonComponent
    {
        public SkeletonDataAsset skeletonDataAsset;
        Skeleton skeleton;

        public SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset ?? (skeletonDataAsset = new SkeletonDataAsset());

        public Skeleton Skeleton => skeleton ?? (skeleton = new Skeleton(SkeletonDataAsset.GetSkeletonData(false)));

        public Dictionary<Material, Material> CustomMaterialOverride { get; } = new Dictionary<Material, Material>();
        public Dictionary<Slot, Material> CustomSlotMaterials { get; } = new Dictionary<Slot, Material>();

        /// <summary>Builds the mesh: nothing is drawn here.</summary>
        public void LateUpdate() { }
    }

    public class SkeletonAnimation : SkeletonRenderer
    {
        public Spine.AnimationState state;

        public SkeletonAnimation()
        {
            state = new Spine.AnimationState(() => Skeleton.Data, () => SkeletonDataAsset.defaultMix);
        }

        public Spine.AnimationState AnimationState => state;

        public void Update(float deltaTime) => state.Update(deltaTime);

        void Update() => Update(Time.deltaTime);
    }

    /// <summary>A skeleton driven by a Mecanim Animator: there is no Animator data here, so it stays posed.</summary>
    public class SkeletonAnimator : SkeletonRenderer
    {
        public class MecanimTranslator
        {
            public void Apply(Skeleton skeleton) { }
        }

        public MecanimTranslator Translator { get; } = new MecanimTranslator();

        public void Update() => Translator.Apply(Skeleton);
    }

    /// <summary>A skeleton drawn in the UI.</summary>
    public class SkeletonGraphic : UnityEngine.UI.MaskableGraphic
    {
        public SkeletonDataAsset skeletonDataAsset;
        Spine.AnimationState state;

        SkeletonDataAsset SkeletonDataAsset => skeletonDataAsset ?? (skeletonDataAsset = new SkeletonDataAsset());

        public Spine.AnimationState AnimationState =>
            state ?? (state = new Spine.AnimationState(() => SkeletonDataAsset.GetSkeletonData(false), () => SkeletonDataAsset.defaultMix));

        public void Update(float deltaTime) => AnimationState.Update(deltaTime);

        void Update() => Update(Time.deltaTime);

        /// <summary>Builds the mesh: nothing is drawn here.</summary>
        public void LateUpdate() { }
    }

    public static class SkeletonExtensions
    {
        public static void SetColor(this Slot slot, Color color)
        {
            slot.r = color.r;
            slot.g = color.g;
            slot.b = color.b;
            slot.a = color.a;
        }
    }
}
