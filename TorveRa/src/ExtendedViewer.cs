/*
 * Converts Rhino geometry into Syverio data and hands it to the client context of
 * DRAMENIX_Application.AppInstance, together with an object state built from ObjAttributes. Create
 * methods return the attributes' ref_id on success and an empty Syverio.ID on failure, so callers
 * must test the returned id. Meshes are flattened into float streams of positions, normals and
 * optional UVs, with quads split into triangles. Polylines become segment index pairs. Most other
 * members pass straight through to the client context. A static table keeps a running count of
 * mesh errors per type.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace TorveRa
{
	internal class ExtendedViewer
	{

		/// <summary>
		/// Reads mesh.Normals by vertex index, so the mesh needs exactly one normal per vertex. UVs
		/// are added only when requested and the mesh has cached texture coordinates; otherwise the
		/// UV stream stays empty.
		/// </summary>
		private static Syverio.MeshData RhinoMeshToRmv(Mesh mesh, bool with_uvs = false)
		{
			Syverio.MeshData data = new Syverio.MeshData();
			for (int vertIndex = 0; vertIndex < mesh.Vertices.Count; vertIndex++)
			{
				data.pos += (float)mesh.Vertices[vertIndex].X;
				data.pos += (float)mesh.Vertices[vertIndex].Y;
				data.pos += (float)mesh.Vertices[vertIndex].Z;

				data.nor += (float)mesh.Normals[vertIndex].X;
				data.nor += (float)mesh.Normals[vertIndex].Y;
				data.nor += (float)mesh.Normals[vertIndex].Z;

				if (with_uvs && mesh.HasCachedTextureCoordinates) {
					data.uvs += mesh.TextureCoordinates[vertIndex].X;
					data.uvs += mesh.TextureCoordinates[vertIndex].Y;
				}
			}

			// A quad face A B C D is sent as the two triangles A B C and A C D.
			for (int faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
			{
				// Example: quad face (0,1,2,3) adds indices 0,1,2,0,2,3; triangle face (4,5,6)
				// adds just 4,5,6.
				data.idx += (uint)mesh.Faces[faceIndex].A;
				data.idx += (uint)mesh.Faces[faceIndex].B;
				data.idx += (uint)mesh.Faces[faceIndex].C;
				if (mesh.Faces[faceIndex].IsQuad)
				{
					data.idx += (uint)mesh.Faces[faceIndex].A;
					data.idx += (uint)mesh.Faces[faceIndex].C;
					data.idx += (uint)mesh.Faces[faceIndex].D;
				}
			}

			return data;
		}

		#region Static Functions 

		public static bool Configure(uint id, Syverio.Configuration config)
		{
			// Unlike Notify, this does not check ClientContext for null before using it.
			return DRAMENIX_Application.AppInstance.ClientContext.Configure(id, config);
		}

		public static bool SetRuntimeSettings(uint id, Syverio.RuntimeSettings settings)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.SetRuntimeSettings(id, settings);
		}

		public static void Notify(string data)
		{
			// Notify does nothing when no client context exists and always addresses client index
			// 0.
			if (DRAMENIX_Application.AppInstance.ClientContext != null)
			{
				DRAMENIX_Application.AppInstance.ClientContext.Notify(0, data);
			}
		}

		public static bool CreateText(string txt, ObjAttributes state)
		{
			// The text is anchored at the origin, so its placement comes from the transform in
			// state.
			Syverio.Point3 pnt = new Syverio.Point3
			{
				x = 0,
				y = 0,
				z = 0
			};

			Syverio.TextData text = new Syverio.TextData
			{
				anchor = pnt,
				font = 1,
				text = txt
			};

			return DRAMENIX_Application.AppInstance.ClientContext.Create(text, state.getObjectStateNoTexture().Move());
		}
		#endregion


		#region Create
		public Syverio.ID CreateBezierTemporary(Rhino.Geometry.Curve bez, ObjAttributes state)
		{
			// Generates a new dynamic id and writes it into state, replacing the id the
			// ObjAttributes constructor generated.
			Syverio.ID rmvId = DRAMENIX_Application.generate_id(true, "");
			state.ref_id = rmvId;
			Syverio.Bezier rmvBez = new Syverio.Bezier();
			if (DRAMENIX_Application.AppInstance.ClientContext.Create(rmvBez, state.getObjectState().Move()))
				return rmvId;
			else
				return new Syverio.ID();
		}

		public static Syverio.ID CreateSphere(Sphere sph, ObjAttributes state)
		{
			Syverio.Sphere sp = new Syverio.Sphere();
			Syverio.Point3 p = new Syverio.Point3();
			p.x = (float)sph.Center.X;
			p.y = (float)sph.Center.Y;
			p.z = (float)sph.Center.Z;
			sp.center =p;
			sp.radius = (float)sph.Radius;

			// The returned id is the one already in state.ref_id, so a caller can learn it before
			// the call.
			if (DRAMENIX_Application.AppInstance.ClientContext.Create(sp, state.getObjectState().Move()))
				return state.ref_id;
			else
				return new Syverio.ID();
		}

		internal static Syverio.ID CreatePolyLine(List<Point3d> polyLine, ObjAttributes state)
		{
			Syverio.MeshData meshData = PolylineToRmv(polyLine);
			// A polyline with fewer than two points yields an empty id, and nothing is sent.
			if (meshData == null)
			{
				return new Syverio.ID();
			}
			if (DRAMENIX_Application.AppInstance.ClientContext.Create(meshData.Move(), state.getObjectState().Move()))
				return state.ref_id;
			else
				return new Syverio.ID();

		}

		internal static Syverio.ID CreatePolyLines(List<List<Point3d>> polyLines, ObjAttributes state)
		{
			// Each line in the aggregate carries its own white object state; the outer state
			// applies to the aggregate as a whole.
			Syverio.MultiData aggregate = new Syverio.MultiData();
			foreach (var line in polyLines)
			{
				// PolylineToRmv returns null for fewer than two points; such a line is left out.
				var data = PolylineToRmv(line);
				if (data != null)
					aggregate.add(data.Move(), TorveRa.Math.Helper.CreateObjectState(new Syverio.Color{r=1, g=1, b=1, a = 1}).Move());
			}
			if (aggregate == null)
			{
				return new Syverio.ID();
			}
			if (DRAMENIX_Application.AppInstance.ClientContext.CreateAggregate(aggregate.Move(), state.getObjectState().Move()))
				return state.ref_id;
			else
				return new Syverio.ID();

		}

		/// <summary>
		/// Example: three points give nine floats in pos and indices 0,1,1,2, which are two
		/// segments sharing the middle vertex. Type 1 is set here, while CreateMesh sets 0 for
		/// triangle data.
		/// </summary>
		private static Syverio.MeshData PolylineToRmv(List<Point3d> polyline)
		{
			Syverio.MeshData data = new Syverio.MeshData();
			if (polyline.Count < 2)
			{
				return null;
			}
			data.pos += (float)polyline[0].X;
			data.pos += (float)polyline[0].Y;
			data.pos += (float)polyline[0].Z;
			for (int vertIndex = 1; vertIndex < polyline.Count; vertIndex++)
			{
				
				data.pos += (float)polyline[vertIndex].X;
				data.pos += (float)polyline[vertIndex].Y;
				data.pos += (float)polyline[vertIndex].Z;
				data.idx += (uint)vertIndex-1;
				data.idx += (uint)vertIndex;
			}
			data.mesh_data_type = 1;
			return data;
		}

		public static Syverio.ID CreateMesh(Rhino.Geometry.Mesh mesh, ObjAttributes state, bool with_uvs = false)
		{
			Syverio.MeshData data = RhinoMeshToRmv(mesh, with_uvs);
			data.mesh_data_type = 0;
			if (DRAMENIX_Application.AppInstance.ClientContext.Create(data.Move(), state.getObjectState().Move()))
				return state.ref_id;
			else
				return new Syverio.ID();
		}

		/// <summary>
		/// Unlike CreateMesh, this leaves mesh_data_type at whatever value a new MeshData has.
		/// </summary>
		public static Syverio.ID CreateAggregate(Rhino.Geometry.Mesh mesh, ObjAttributes state, bool with_uvs = false)
		{
			Syverio.MeshData data = RhinoMeshToRmv(mesh, with_uvs);
			if (DRAMENIX_Application.AppInstance.ClientContext.Create(data.Move(), state.getObjectState().Move()))
				return state.ref_id;
			else
				return new Syverio.ID();
		}

		public static Mesh GetRhinoMeshFromBox(BoundingBox box)
		{
			return TorveRa.Math.Helper.GetRhinoMeshFromBox(box);
		}

		public static Syverio.ID CreateMeshFromBox(BoundingBox box, ObjAttributes state, bool with_uvs = false)
		{
			// The box is turned into a Rhino mesh by the helper, then sent exactly as CreateMesh
			// would send it.
			Syverio.MeshData data = RhinoMeshToRmv(GetRhinoMeshFromBox(box), with_uvs);
			if (DRAMENIX_Application.AppInstance.ClientContext.Create(data.Move(), state.getObjectState().Move()))
				return state.ref_id;
			else
				return new Syverio.ID();
		}

		public Syverio.ID CreateInstance(ObjAttributes state, Syverio.ID ref_id)
		{
			// The new state refers to the existing object ref_id, and the method returns the
			// state's own id.
			if (DRAMENIX_Application.AppInstance.ClientContext.CreateInstance(state.getObjectState().Move(), ref_id))
				return state.ref_id;
			else
				return new Syverio.ID();
		}

		public static bool Clip(Syverio.ClippingObject clipobj)
		{
			List < Syverio.ClippingObject > list= new List<Syverio.ClippingObject>();
			// A null clipobj sends an empty list to SetClippingObjects.
			if (clipobj != null)
			{
				list.Add(clipobj);
			}
			return DRAMENIX_Application.AppInstance.ClientContext.SetClippingObjects(list);
		}

		public static bool StartBatching(uint time, bool dynamic)
		{
			// time is in whole seconds; 5 becomes a five-second TimeSpan.
			return DRAMENIX_Application.AppInstance.ClientContext.StartBatching(TimeSpan.FromSeconds(time), dynamic);
		}

		public static bool StopBatching()
		{
			return DRAMENIX_Application.AppInstance.ClientContext.StopBatching();
		}
		#endregion


		#region Destroy
		public static bool DestroyGroup(Syverio.ID id)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.DestroyGroup(id);
		}

		public static bool DestroyObject(Syverio.ID id)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.DestroyObject(id);
		}
		#endregion

		#region Get
		public int? GetApiVersion(uint client_index)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.GetApiVersion(client_index);
		}

		public UInt64 GetNumberOfConnectedClients()
		{
			return DRAMENIX_Application.AppInstance.ClientContext.GetNumberOfConnectedClients();
		}

		public static Syverio.OutputStatus GetStatus()
		{

			// Always queries client index 0.
			return DRAMENIX_Application.AppInstance.ClientContext.GetStatus(0);
		}

		public Syverio.SysInfo GetSysInfo(uint? client_index)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.GetSysInfo(client_index);
		}

		public string GetVersion(uint client_index)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.GetVersion(client_index);
		}
		#endregion

		#region Notify
		public bool Notify(uint client_index, string message)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.Notify(client_index, message);
		}
		#endregion

		#region SetStatus
		public static bool SetStatus(Syverio.InputStatus status)
		{
			// The single status is wrapped in a one-element array because SetStatus takes an
			// array.
			return DRAMENIX_Application.AppInstance.ClientContext.SetStatus(new Syverio.InputStatus[] { status });
		}
		#endregion


		#region Shutdown
		public static bool Shutdown()
		{
			return DRAMENIX_Application.AppInstance.ClientContext.Shutdown();
		}
		#endregion

		#region Update

		public static bool UpdateObject(ObjAttributes state)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(state.getObjectState().Move());
		}

		public static bool UpdateObject(Syverio.ObjectState state)
		{
			return DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(state.Move());
		}
		#endregion

		#region WaitInitialization
		public bool WaitInitialization()
		{
			return DRAMENIX_Application.AppInstance.ClientContext.WaitInitialization();
		}
		#endregion



		/// <summary>
		/// Static, so the counts are shared by every caller and kept for the life of the process.
		/// </summary>
		private static Dictionary<EMeshError, int> Errors {get; set;} = new Dictionary<EMeshError, int>();
		public enum EMeshError
		{
			MissingTriangles,
			MissingNormals
		}

		/// <summary>
		/// A type that has never been logged reads as 0.
		/// </summary>
		public static int ErrorCount(EMeshError errorType)
		{
			if( Errors.ContainsKey( errorType ))
			{
				return Errors[errorType];
			}
			return 0;
		}

		/// <summary>
		/// Adds count to the running total for the type; the first log for a type creates its
		/// entry.
		/// </summary>
		private static void LogError(EMeshError errorType, int count)
		{
			if (Errors.ContainsKey(errorType))
			{
				Errors[errorType] += count;
			}
			else
			{
				Errors[errorType] = count;
			}
		}
	}	
}
