namespace Spine.Unity {
	/// <summary>
	/// Handlers receive the animating component, so they can reach its Skeleton.
	/// </summary>
	public delegate void UpdateBonesDelegate (ISkeletonAnimation animated);

	/// <summary>Interface for Unity Components that animate a skeleton.</summary>
	public interface ISkeletonAnimation {
		event UpdateBonesDelegate UpdateLocal;
		event UpdateBonesDelegate UpdateWorld;
		event UpdateBonesDelegate UpdateComplete;

		void LateUpdate();

		Skeleton Skeleton { get; }
	}
}
