namespace PP {
	// The environment PP runs in: on a mobile device (DevMobile) its meshes are drawn by mesh objects
	// (MeshFilter + MeshRenderer) instead of Graphics.DrawMesh.
	public static class PPEnv {
		public enum EEnv {
			Dev,
			DevMobile
		}

		/// <summary>
		/// Set before any PPMesh is built; PPMesh reads it on every access.
		/// </summary>
		public static EEnv Env = EEnv.Dev;
	}
}
