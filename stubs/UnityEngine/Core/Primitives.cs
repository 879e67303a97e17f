// Stand-in for Unity (UnityEngine): the built-in primitive shapes GameObject.CreatePrimitive makes.
namespace UnityEngine {
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    /// <summary>Builds a primitive: a mesh of the shape's size, a renderer with the default material, and a collider that fits.</summary>
    internal static class Primitives {
        static Material defaultMaterial;

        internal static GameObject Create(PrimitiveType type) {
            var go = new GameObject(type.ToString());
            var size = type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder ? new Vector3(1, 2, 1)
                : type == PrimitiveType.Plane ? new Vector3(10, 0, 10) : type == PrimitiveType.Quad ? new Vector3(1, 1, 0) : Vector3.one;
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString(), bounds = new Bounds(Vector3.zero, size) };
            if (!defaultMaterial) defaultMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
            go.AddComponent<MeshRenderer>().sharedMaterial = defaultMaterial;
            if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
            else if (type == PrimitiveType.Capsule || type == PrimitiveType.Cylinder) go.AddComponent<CapsuleCollider>();
            else go.AddComponent<BoxCollider>().size = size;
            return go;
        }
    }
}
