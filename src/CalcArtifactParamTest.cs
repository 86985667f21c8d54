/*
 * Debug scene that shows an artifact's stats for one level and exports every level's stats to an
 * .xls workbook. OnGUI reads an id and a level. Calc Params looks up the master record, checks the
 * level against level_max and, on success, sets the shared artifact field, which ShowParams draws
 * every frame as two columns of labels. Calc All Level Params passes the master to CalcAllParams,
 * which builds the workbook through AddHeader and AddCell with one row per level and saves it
 * under a file name containing the id. A missing master or a level above the maximum is reported
 * in the error label.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BattleServer.Shared.Logic;
using App.Controller;
using static App.Global;
using App.Model.Artifact;
using App.Model.Master;
using App.Util;
using UnityEngine;

public class CalcArtifactParamTest : SceneController
{
	/// <summary>
	/// {0} is filled with the master id in CalcAllParams, so id 1001 gives artifact_params1001.xls;
	/// the Assets/.. prefix resolves to the folder that contains Assets, relative to the working
	/// directory.
	/// </summary>
	private const string EXCEL_PATH = "Assets/../artifact_params{0}.xls";

	/// <summary>
	/// Font name applied to both the header font and the data font created for each workbook.
	/// </summary>
	private const string FONT_NAME = "Osaka";

	// artifactごとのそーち分析用excel出力テスト
	private int artifactId;

	/// <summary>
	/// Only compared against level_max, so any value at or below it is accepted, including zero or
	/// negatives.
	/// </summary>
	private int level;

	/// <summary>
	/// Drawn every frame at (0,150); reset to empty after a successful Calc Params, while a
	/// successful Calc All Level Params leaves it as it was.
	/// </summary>
	private string error;

	/// <summary>
	/// Shared between the Calc Params button, which sets its master id and level, and ShowParams,
	/// which reads its basicStatus and resistance every frame; CalcAllParams works on its own
	/// instance instead.
	/// </summary>
	private App.Model.Artifact.Artifact artifact = new App.Model.Artifact.Artifact();

	/// <summary>
	/// Header labels for the export, 32 in all; their order must match the paramValues array in
	/// CalcAllParams, because AddCell writes both left to right from column 1 and each value must
	/// land under its label.
	/// </summary>
	private List<string> paramNames = new List<string>()
	{
		"Lv", "HP", "MP", "物攻", "魔攻", "物防", "魔防", "回魔", "俊敏", "回避", "命中", "クリティカル",
		"即死耐性", "石化耐性", "睡眠耐性", "毒耐性",
		"混乱耐性", "麻痺耐性", "暗闇耐性", "封印耐性",
		"スタン耐性", "幻惑耐性", "火属性耐性",
		"水属性耐性", "土属性耐性", "風属性耐性",
		"冷属性耐性", "雷属性耐性", "聖属性耐性",
		"闇属性耐性", "物理耐性", "魔法耐性"
	};

	private IEnumerator OnLoad(ControllerRequest req)
	{
		// Yields once and does no loading work.
		yield return false;
	}

	private void OnGUI()
	{
		GUILayout.Label("artifact id");
		// The whole int range is allowed here, so the only checks happen when a button is pressed.
		artifactId = DebugGUILayout.IntField(artifactId, int.MinValue, int.MaxValue);

		GUILayout.Label("level");
		level = DebugGUILayout.IntField(level, int.MinValue, int.MaxValue);

		if (GUILayout.Button("Calc Params"))
		{
			App.Model.Master.Artifact a = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(artifactId);
			// A null lookup means no master exists for the typed id; the shared artifact is then
			// left unchanged.
			if (a == null)
			{
				error = "can not get artifact master!";
			}
			else if (a.level_max < level)
			{
				error = "this artifact's max level is " + a.level_max;
			}
			else
			{
				// The error is cleared and artifact updated only on success, so after a failed
				// press the previous valid values stay on screen.
				error = string.Empty;
				artifact.artifactMasterId = artifactId;
				artifact.level = level;
			}
		}

		// 全レベル分のパラメータを出力する
		if (GUILayout.Button("Calc All Level Params"))
		{
			// Looks the master up again instead of reusing an earlier Calc Params result, so this
			// works without pressing Calc Params first; the typed level is not used.
			App.Model.Master.Artifact a = MasterCacher<ArtifactCacher, App.Model.Master.Artifact>.Instance().FindFromID(artifactId);
			if (a == null)
			{
				error = "can not get artifact master!";
			}
			else
			{
				CalcAllParams(a);
			}
		}

		GUI.Label(new Rect(0, 150, 200, 50), error);

		// Runs every frame whether or not a button was pressed; before any successful Calc Params
		// it shows the values of a freshly constructed Artifact.
		ShowParams();
	}

	/// <summary>
	/// Draws label/value pairs at absolute positions: the 11 basic stats with labels at x 200 and
	/// values at x 300, y stepping by 20 from 0 to 200, then the 20 resistances at x 400 and 500, y
	/// from 0 to 380.
	/// </summary>
	private void ShowParams()
	{
		int lx1Label = 200;
		int lx1Param = 300;
		int width = 200;
		int height = 20;
		int y = 0;

		GUI.Label(new Rect(lx1Label, y, width, height), "HP");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.hp.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "MP");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.mp.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "物攻");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.attack_physical.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "魔攻");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.attack_magic.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "物防");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.defance_physical.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "魔防");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.defance_magic.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "回魔");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.heal_magic.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "俊敏");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.speed.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "回避");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.dodge.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "命中");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.accuracy.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "クリティカル");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.basicStatus.critical.ToString());

		// 左側は終わり、右側に移る
		lx1Label = 400;
		lx1Param = 500;
		y = 0;

		GUI.Label(new Rect(lx1Label, y, width, height), "即死耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_death.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "石化耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_stone.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "睡眠耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_sleep.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "毒耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_poison.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "混乱耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_confusion.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "麻痺耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_paralyses.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "暗闇耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_blind.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "封印耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_seal.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "スタン耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_stun.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "幻惑耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_delusion.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "火属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_fire.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "水属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_water.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "土属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_earth.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "風属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_wind.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "冷属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_cold.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "雷属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_thunder.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "聖属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_light.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "闇属性耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_elem_dark.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "物理耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_phy.ToString());
		y += height;

		GUI.Label(new Rect(lx1Label, y, width, height), "魔法耐性");
		GUI.Label(new Rect(lx1Param, y, width, height), artifact.resistance.resistance_mag.ToString());
	}

	/// <summary>
	/// Creates one sheet named after the master id, writes the header through AddHeader, then one
	/// row per level from 1 to level_max, and finally saves the workbook to EXCEL_PATH.
	/// </summary>
	private void CalcAllParams(App.Model.Master.Artifact master)
	{
		IWorkbook book = new HSSFWorkbook();
		ISheet sheet = book.CreateSheet(master.id.ToString());
		var font = book.CreateFont();
		font.FontName = FONT_NAME;
		// Data cells get thin borders on all four sides and no fill, unlike the green header row.
		var cellStyle = book.CreateCellStyle();
		cellStyle.SetFont(font);
		cellStyle.BorderTop = BorderStyle.Thin;
		cellStyle.BorderLeft = BorderStyle.Thin;
		cellStyle.BorderBottom = BorderStyle.Thin;
		cellStyle.BorderRight = BorderStyle.Thin;

		AddHeader(book, sheet, master);

		// A local Artifact, so the per-level loop leaves the shared field that ShowParams draws
		// untouched.
		App.Model.Artifact.Artifact artifact = new App.Model.Artifact.Artifact();
		artifact.artifactMasterId = master.id;
		// ヘッダ記述を回避するため1レベルずらす
		var rowIndex = 5;
		// 最大レベルまで取る
		for(var i = 1; i <= master.level_max; ++i)
		{
			// Only level changes between iterations, so any difference between rows comes from how
			// Artifact derives basicStatus and resistance from its level.
			artifact.level = i;

			// Same order and count as paramNames: level first, then the 11 basic stats, then the
			// 20 resistances.
			string[] paramValues = new string[]{
				artifact.level.ToString(), artifact.basicStatus.hp.ToString(),        artifact.basicStatus.mp.ToString(),  artifact.basicStatus.attack_physical.ToString(), artifact.basicStatus.attack_magic.ToString(), artifact.basicStatus.defance_physical.ToString(), artifact.basicStatus.defance_magic.ToString(), artifact.basicStatus.heal_magic.ToString(),
				artifact.basicStatus.speed.ToString(),            artifact.basicStatus.dodge.ToString(),       artifact.basicStatus.accuracy.ToString(),           artifact.basicStatus.critical.ToString(),
				artifact.resistance.resistance_death.ToString(),     artifact.resistance.resistance_stone.ToString(),     artifact.resistance.resistance_sleep.ToString(),      artifact.resistance.resistance_poison.ToString(),
				artifact.resistance.resistance_confusion.ToString(), artifact.resistance.resistance_paralyses.ToString(), artifact.resistance.resistance_blind.ToString(),   artifact.resistance.resistance_seal.ToString(),
				artifact.resistance.resistance_stun.ToString(),      artifact.resistance.resistance_delusion.ToString(),  artifact.resistance.resistance_elem_fire.ToString(),  artifact.resistance.resistance_elem_water.ToString(),
				artifact.resistance.resistance_elem_earth.ToString() , artifact.resistance.resistance_elem_wind.ToString(), artifact.resistance.resistance_elem_cold.ToString(),  artifact.resistance.resistance_elem_thunder.ToString(),
				artifact.resistance.resistance_elem_light.ToString(), artifact.resistance.resistance_elem_dark.ToString(), artifact.resistance.resistance_phy.ToString(),         artifact.resistance.resistance_mag.ToString()
			};
			// Starts at column 1, like the header, so each value sits under its label; with
			// level_max 3 the data goes to rows 5, 6 and 7.
			AddCell(sheet, cellStyle, rowIndex, 1, paramValues);

			rowIndex++;
		}

		// OpenOrCreate with Write access opens an existing file for this id or creates a new one,
		// and the using block closes the stream after the write.
		using(var stream = new FileStream(string.Format(EXCEL_PATH, master.id.ToString()), FileMode.OpenOrCreate, FileAccess.Write))
		{
			book.Write(stream);
		}
	}

	// ヘッダ作成
	private void AddHeader(IWorkbook book, ISheet sheet, App.Model.Master.Artifact master)
	{
		// Rows 1 and 2 (zero-based) hold the id and the name for gender 0 without borders, row 3
		// stays empty, and row 4 holds the bordered light-green header.
		var font = book.CreateFont();
		font.FontName = FONT_NAME;
		var cellStyle = book.CreateCellStyle();
		cellStyle.SetFont(font);

		AddCell(sheet, cellStyle, 1, 1, new[] { master.id.ToString() });
		AddCell(sheet, cellStyle, 2, 1, new[] { master.GetNameForGender(0) });

		// A second style is created instead of editing the first, because cell styles are shared
		// and editing it would also restyle the id and name cells already written.
		cellStyle = book.CreateCellStyle();
		cellStyle.SetFont(font);
		cellStyle.BorderTop = BorderStyle.Thin;
		cellStyle.BorderLeft = BorderStyle.Thin;
		cellStyle.BorderBottom = BorderStyle.Thin;
		cellStyle.BorderRight = BorderStyle.Thin;
		cellStyle.FillForegroundColor = IndexedColors.LightGreen.Index;
		// With SolidForeground, FillForegroundColor becomes the visible background of the header
		// cells.
		cellStyle.FillPattern = FillPattern.SolidForeground;
		AddCell(sheet, cellStyle, 4, 1, paramNames.ToArray());
	}

	// valueで渡された値を、そのまま右隣に式付ける
	private void AddCell(ISheet sheet, ICellStyle style, int rowIndex, int cellIndex, string[] values)
	{
		// Each call creates the row at rowIndex, so callers give every call its own row; values
		// fill successive columns from cellIndex, e.g. 32 values starting at 1 fill columns 1 to
		// 32.
		var row = sheet.CreateRow(rowIndex);
		foreach (var value in values)
		{
			var cell = row.CreateCell(cellIndex);
			cell.CellStyle = style;
			// The string overload stores text cells, so the numeric stats appear in the sheet as
			// text rather than as numbers.
			cell.SetCellValue(value);
			cellIndex++;
		}
	}
}
