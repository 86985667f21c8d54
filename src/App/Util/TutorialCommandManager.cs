using System.Collections.Generic;

namespace App.Util
{
	/// <summary>
	/// チュートリアルコマンドマネージャー
	/// </summary>
	class TutorialCommandManager : MarkupLanguageCommandList
	{
		/// <summary>
		/// コマンドの全体一覧を生成する
		/// </summary>
		/// <returns></returns>
		override public List<MarkupLanguageCommandBase> GenerateCommandList()
		{
			// Each command is created once here, so any state a command keeps in fields (such as
			// the focus item count) is shared by every later use of that command within the
			// script.
			return new List<MarkupLanguageCommandBase>
			{
				// 喋る
				new CommandTeller(),
				// キーワード
				new CommandKeyword(),
				// ニックネーム
				new CommandNickName(),
				// ウィンドウ表示
				new CommandMessageVisible(),
				// ウィンドウ反転
				new CommandMessageFlip(),
				// 待機
				new CommandSleep(),
				// 生成
				new CommandObject(),
				// 移動
				new CommandMove(),
				// 表示切り替え
				new CommandVisible(),
				// スケール変更
				new CommandScale(),
				// テクスチャ切り替え
				new CommandTexture(),
				// 指定アルファ値への変更
				new CommandMaskAlpha(),
				// フォーカス
				new CommandFocus(),
				// フォーカスドラッグ
				new CommandFocusDrag(),
				// フォーカス中のタッチ待ち
				new CommandFocusWait(),
				// 箇所指定イベント
				new CommandEvent(),
				// シナリオ
				new CommandScenario(),
				// シーンロード待ち
				new CommandSceneLoadWait(),
				// チュートリアルバトルへ
				new CommandGotoTutorialBattle(),
				// 自動戦闘
				new CommandAutoAttack(),
				// 自動戦闘終了待ち
				new CommandAutoAttackWait(),
				// スキル使用
				new CommandSkillUse(),
				// 文字列表示
				new CommandBattleAction(),
				// 文字列表示（チャット）
				new CommandBattleChat(),
				// 文字列表示（吹き出し）
				new CommandActionBalloon(),
				// 攻撃ターゲット
				new CommandAttackTarget(),
				// バトルエフェクト
				new CommandBattleEffect(),
				// 4Dダメージ表示
				new CommandBattleDamage(),
				// 戦闘終了ブロック
				new CommandBattleEndBlock(),
				// スキルスロット状態更新
				new CommandLoadSkillSlot(),
				// プラズマ生成
				new CommandPlasmaBirth(),
				// プラズマ使用
				new CommandPlasmaPass(),
				// アクティブ開放
				new CommandFreePlay(),
				// バトル終了
				new CommandBattleQuit(),
				// アクティブ待機
				new CommandActiveWait(),
				// バトルステージトーンダウン
				new CommandStageToneDown(),
				// SE演出
				new CommandPlaySE(),

				// CV演出
				new CommandPlayCV(),

			};
		}
	}
}
