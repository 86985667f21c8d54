/*
 * Holds a pose master row, tying an avatar motion to an artifact type, subtype and gender.
 */
using System;
using JsonFx;
using BattleServer.Shared.Model;

namespace App.Model.Master
{
	/// <summary>
	/// ポーズモデルクラス
	/// </summary>
	[Serializable]
	public class Pose : ModelBase
	{
		public int id;
		public string name;
		public string type_name;
		public Artifact.Type type;
		public Artifact.SubType subtype;
		public Artifact.GenderString gender;
		public string avatar_motion_name;
		public string motion_type;
		public string motion;
		public int is_default;
	}
}
