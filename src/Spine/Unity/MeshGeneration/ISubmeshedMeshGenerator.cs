/*
 * Two-step generation: GenerateInstruction turns a skeleton into a whole-mesh instruction, which
 * GenerateMesh then turns into a mesh with materials; Separators lists slots.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Spine.Unity.MeshGeneration {
	public interface ISubmeshedMeshGenerator {
		SubmeshedMeshInstruction GenerateInstruction (Skeleton skeleton);
		MeshAndMaterials GenerateMesh (SubmeshedMeshInstruction wholeMeshInstruction);

		List<Slot> Separators { get; }
		float ZSpacing { get; set; }
		bool PremultiplyVertexColors { get; set; }
		bool AddNormals { get; set; }
		bool AddTangents { get; set; }
	}
}
