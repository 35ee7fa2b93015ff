/*
 * Shared Spine runtime contracts: loaders that build attachments and load or unload textures, the
 * Timeline that applies animation to a skeleton, updatable constraints with an order, and enums
 * for attachment, blend, texture and constraint settings.
 */
using System;

namespace Spine {
	public interface AttachmentLoader {
		RegionAttachment NewRegionAttachment (Skin skin, String name, string path);
		MeshAttachment NewMeshAttachment (Skin skin, String name, string path);
		BoundingBoxAttachment NewBoundingBoxAttachment (Skin skin, String name);
		PathAttachment NewPathAttachment (Skin skin, String name);
	}

	public enum AttachmentType {
		Region,
		Boundingbox,
		Mesh,
		Linkedmesh,
		Path
	}

	public enum BlendMode {
		normal, additive, multiply, screen
	}

	public enum Format {
		Alpha, Intensity, LuminanceAlpha, RGB565, RGBA4444, RGB888, RGBA8888
	}

	public enum PositionMode {
		Fixed, Percent
	}

	public enum RotateMode {
		Tangent, Chain, ChainScale
	}

	public enum SpacingMode {
		Length, Fixed, Percent
	}

	public enum TextureFilter {
		Nearest,
		Linear,
		MipMap,
		MipMapNearestNearest,
		MipMapLinearNearest,
		MipMapNearestLinear,
		MipMapLinearLinear
	}

	public interface TextureLoader {
		void Load (AtlasPage page, string path);
		/// <summary>
		/// With using System, Object here is System.Object, so any texture type can be handed back
		/// for unloading.
		/// </summary>
		void Unload (Object texture);
	}

	public enum TextureWrap {
		MirroredRepeat,
		ClampToEdge,
		Repeat
	}

	public interface Timeline {
		void Apply (Skeleton skeleton, float lastTime, float time, ExposedList<Event> events, float alpha, bool setupPose, bool mixingOut);

		int PropertyId { get; }
	}

	enum TimelineType {
		Rotate, Translate, Scale, Shear, Attachment, Color, Deform, Event, DrawOrder, IkConstraint, TransformConstraint, PathConstraintPosition, PathConstraintSpacing, PathConstraintMix
	}

	/// <summary>
	/// Bit flags: OnlyTranslation (7) combines NoRotationOrReflection (1), NoScale (2) and bit 4;
	/// NoScaleOrReflection (6) is NoScale plus bit 4.
	/// </summary>
	[Flags]
	public enum TransformMode {
		Normal = 0,
		OnlyTranslation = 7,
		NoRotationOrReflection = 1,
		NoScale = 2,
		NoScaleOrReflection = 6
	}

	public interface IUpdatable {
		void Update();
	}

	public interface IConstraint : IUpdatable {
		int Order { get; }
	}
}
