/*
 * Keeps registered weekly event panels in step with one show-battle-deck-button flag: the setter
 * pushes the flag to every registered panel, and AddPanel copies the current flag into each new
 * panel before storing it.
 */
using System.Collections.Generic;

using UnityEngine;

/** <summary>メニューにあるパネルのプログレスや遷移を管理するクラスのベースクラスだよ。</summary> */
public class WeeklyEventMenuPanelsControllerBase : MonoBehaviour {
 private List<WeeklyEventPanel> panels = new List<WeeklyEventPanel>();

 private bool isShowBattleDeckButtonEnabled = true;

 protected List<WeeklyEventPanel> Panels {
  get { return this.panels; }
 }

 public bool IsShowBattleDeckButtonEnabled {
  get {
   return this.isShowBattleDeckButtonEnabled;
  }
  set {
   this.isShowBattleDeckButtonEnabled = value;
   // パネルのボタンの有効化/無効化する。
   foreach(WeeklyEventPanel panel in this.panels) {
    panel.IsShowBattleDeckButtonEnabled = value;
   }
  }
 }

 /** <summary>AWakeを派生</summary> */
 protected virtual void Awake() {
 }

 /** <summary>パネル追加</summary> */
 protected void AddPanel(WeeklyEventPanel panel) {
  // Copying the flag here lets panels added after a change still match it.
  panel.IsShowBattleDeckButtonEnabled = this.isShowBattleDeckButtonEnabled;
  this.panels.Add(panel);
 }
}
