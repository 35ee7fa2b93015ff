/*
 * Builds one Unity mesh from a skeleton, keeps the last result, and exposes vertex options; Scale
 * is write-only.
 */
namespace Spine.Unity.MeshGeneration {
	public interface ISimpleMeshGenerator {
		UnityEngine.Mesh GenerateMesh (Skeleton skeleton);
		UnityEngine.Mesh LastGeneratedMesh { get; }

		float Scale { set; }
		float ZSpacing { get; set; }
		bool PremultiplyVertexColors { get; set; }
		bool AddNormals { get; set; }
		bool AddTangents { get; set; }
	}
}
