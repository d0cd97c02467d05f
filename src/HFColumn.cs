/*
 * Fills one result column for a hunting, foraging, odd-jobs or healing outcome. The constructor
 * finds "Col"+colid under back and picks up optional children (cargo holder, stats, heal mask with
 * scroller, per-type decor), skipping any that are absent. The Set methods then write one result
 * into those parts, and Update must run each frame to drive the heal scroller.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class HFColumn {
	Tooltip tooltip;
	Canvas canvas;

	Scroller scroller;
	int colid;
	TextMeshProUGUI titleText;
	TextMeshProUGUI resultText;
	TextMeshProUGUI statsText;
	GameObject cargoHolder;
	GameObject decorHunting;
	GameObject decorForaging;
	GameObject decorOddJobs;
	GameObject decorHealing;
	GameObject healMask;
	TextMeshProUGUI healDescription;

	public HFColumn (int colid, GameObject back, Tooltip tooltip, Canvas canvas) {
		this.canvas = canvas;
		this.tooltip = tooltip;
		this.colid = colid;
		GameObject col = back.transform.Find("Col"+colid).gameObject;

		titleText = col.transform.Find("Title").GetComponent<TextMeshProUGUI>();
		titleText.text = "";

		resultText = col.transform.Find("TestResult").GetComponent<TextMeshProUGUI>();
		resultText.text = "";

		if (col.transform.Find("CargoHolder"))
			cargoHolder = col.transform.Find("CargoHolder").gameObject;

		if (col.transform.Find("Stats")) {
			statsText = col.transform.Find("Stats").GetComponent<TextMeshProUGUI>();
			statsText.text = "";
		}

		// The heal panel stays hidden until SetHealingResult. Its scroller exists only for columns
		// that have a Mask child.
		if (col.transform.Find("Mask")) {
			healMask = col.transform.Find("Mask").gameObject;
			healMask.SetActive(false);
			healDescription = healMask.transform.Find("Content/Description").GetComponent<TextMeshProUGUI>();
			scroller = new Scroller(canvas, healMask);
			scroller.Initialize();
		}

		if (col.transform.Find("DecorHunting")) {
			decorHunting = col.transform.Find("DecorHunting").gameObject;
			decorHunting.SetActive(false);
		}

		if (col.transform.Find("DecorForaging")) {
			decorForaging = col.transform.Find("DecorForaging").gameObject;
			decorForaging.SetActive(false);
		}

		if (col.transform.Find("DecorOddJobs")) {
			decorOddJobs = col.transform.Find("DecorOddJobs").gameObject;
			decorOddJobs.SetActive(false);
		}

		if (col.transform.Find("DecorHealing")) {
			decorHealing = col.transform.Find("DecorHealing").gameObject;
			decorHealing.SetActive(false);
		}
	}

	/// <summary>
	/// Only activates the matching decor; it never hides others, and a missing decor is ignored.
	/// </summary>
	public void SetDecor (HFType type) {
		switch (type) {
		case HFType.Hunting:
			if (decorHunting) {
				decorHunting.SetActive(true);
				return;
			}
			break;
		case HFType.Foraging:
			if (decorForaging) {
				decorForaging.SetActive(true);
				return;
			}
			break;
		case HFType.OddJobs:
			if (decorOddJobs) {
				decorOddJobs.SetActive(true);
				return;
			}
			break;
		case HFType.Healing:
			if (decorHealing)
				decorHealing.SetActive(true);
			break;
		}
	}

	public void SetTitle (string title) {
		titleText.text = title;
	}

	public void SetTestResult (CriticalTest criticalTest) {
		resultText.text = criticalTest.Format();
	}

	/// <summary>
	/// Needs the Mask child. The scroll height is the text height plus 20 of padding.
	/// </summary>
	public void SetHealingResult (HFResult hfResult) {
		healMask.SetActive(true);
		healDescription.text = hfResult.healinfo;

		if (scroller != null)
			scroller.UpdateHeight(healDescription.preferredHeight+20);
	}

	/// <summary>
	/// Requires the Stats child. Each known property change becomes a bold line, green when
	/// positive and red otherwise; money uses the caravan's format, and other titles are plural
	/// when qty &gt; 1. Unknown properties are skipped, and an empty list gets a fallback line for
	/// hunting or foraging only.
	/// </summary>
	public void SetHFResult (HFResult hfResult) {
		string str = "";
		foreach (PropQty pq in hfResult.propList) {
			Property prop = Property.FindByProp(pq.prop);

			if (!prop)
				continue;

			int qty = pq.qty;
			string colorStr = (qty>0 ? VisualTweak.Green : VisualTweak.Red);
			if (pq.prop == Prop.Money) {
				str += "<b><color="+colorStr+">"+Game.game.caravan.FormatMoney(qty)+"</color></b>\n";
			}
			else {
				string qtyStr = String.Sign(qty);
				str += "<b><color="+colorStr+">"+qtyStr+"</color></b> "+prop.GetTitle(qty>1)+"\n";
			}
		}
		if (str.Length==0) {
			if (hfResult.type==HFType.Hunting)
				str = "No scouts harmed\n";
			else if (hfResult.type==HFType.Foraging)
				str = "No foragers harmed\n";
		}
		statsText.text = str;

		// Goods icons fill a two-column grid of 150×130 cells, with at most two rows (four items);
		// a fifth logs a warning and stops. For example, the third item has xi=0, yi=1 and lands
		// at (0,-130). Each call adds new instances, and tooltip ids include colid so columns do
		// not collide.
		if (hfResult.goodsList.Count > 0) {
			float w = 150;
			float h = 130;
			int yi=0;
			int xi=0;
			foreach (GoodsQty gq in hfResult.goodsList) {
				if (yi==2) {
					Debug.LogWarning("HFResult goods overflow");
					break;
				}
				Goods goods = gq.goods;
				int goodsQty = gq.qty;

				float x = xi * w;
				float y = yi * h;

				GameObject icon = UnityEngine.Object.Instantiate(HFResultUI.goodsPrefab);
				icon.transform.SetParent(cargoHolder.transform);
				icon.transform.localPosition = new Vector3(x, -y, 0);
				icon.transform.localScale = new Vector3(1, 1, 1);

				GameObject holder = icon.transform.Find("Holder").gameObject;
				holder.transform.Find("Empty").gameObject.SetActive(false);
				holder.transform.Find("Stash").gameObject.SetActive(false);
				holder.transform.Find("FilledDrag").gameObject.SetActive(false);
				holder.transform.Find("NotAvail").gameObject.SetActive(false);
				holder.transform.Find("Qty/Text").GetComponent<TextMeshProUGUI>().text = ""+goodsQty;
				Image img = holder.transform.Find("Icon").GetComponent<Image>();
				img.sprite = goods.GetIcon();

				string goodsTooltip = goods.GetTooltip();
				tooltip.AddLink("hfresult", "goods_"+colid+"_"+goods.GetID(), goodsTooltip, icon, img.gameObject, true);

				xi++;
				if (xi==2) {
					xi=0;
					yi++;
				}
			}
		}
	}

	public void Update () {
		if (scroller != null)
			scroller.Update();
	}
}
