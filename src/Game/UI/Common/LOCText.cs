/*
 * Localized TextMeshPro label. It picks a per-language font from Resources and, when LOCKey is
 * set, fills its text from LOCTABLE once the table exists. LOCValue holds a template for item or
 * skill descriptions. The Replace overloads turn that template into final text by swapping each
 * token between '|' marks for a stat value colored green.
 */
using System;
using TMPro;
using UnityEngine;
using Resources = UnityEngine.Resources;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;

namespace Game
{
  public class LOCText : MonoBehaviour
  {
    public TextMeshProUGUI Text;
    public string LOCKey;

    protected string _LOCValue;

    private void Awake()
    {
      // Falls back to a TextMeshProUGUI on the same object when none is assigned in the inspector.
      if (Text == null)
        Text = GetComponent<TextMeshProUGUI>();
    }
		public string LOCValue
		{
			get
			{
				return _LOCValue;
			}
			set
			{
				_LOCValue = value;
			}
		}

		private System.Collections.IEnumerator Start()
    {
      while (LOCTABLE.Instance == null) yield return null; // the table comes with GameManager, which a scene's Start may create
      RefreshFont();
    }

    public void RefreshFont()
    {
      // Only four languages have fonts; for any other language the current font is kept, though
      // the text is still refreshed below.
      if (LOCTABLE.Language == LOCTABLE.ELANGUAGE.English)
      {
        Text.font = Resources.Load("Fonts/arial SDF") as TMP_FontAsset;
      }
      else if (LOCTABLE.Language == LOCTABLE.ELANGUAGE.Japanese)
      {
        Text.font = Resources.Load("Fonts/arial_jp SDF") as TMP_FontAsset;
      }
      else if (LOCTABLE.Language == LOCTABLE.ELANGUAGE.Chinese)
      {
        Text.font = Resources.Load("Fonts/arial_cn SDF") as TMP_FontAsset;
      }
      else if (LOCTABLE.Language == LOCTABLE.ELANGUAGE.ChineseTraditional)
      {
        Text.font = Resources.Load("Fonts/arial_cn_tr SDF") as TMP_FontAsset;
      }

      // Without a key the text is left as it is, so labels filled by code keep their content.
      if (!String.IsNullOrEmpty(LOCKey))
        Text.text = LOCTABLE.GetString(LOCKey);
    }

    public void Replace(ItemData item, int level)
    {
      // Tokens sit between '|' marks, so even indices are literal text and odd indices are tokens.
      // For example, 'Cuts |DamageCut| for |Guard.Life|' splits into 'Cuts ', 'DamageCut', ' for
      // ', 'Guard.Life' and an empty string, and a damage cut of 0.125 becomes a green '12.5%'.
      string[] split = _LOCValue.Split('|');
      if (split == null || split.Length == 0)
        return;

      string s = String.Empty;
      for (int i = 0; i < split.Length; i++)
      {
        string exec = split[i];
        if (i % 2 == 0)
        {
          s += exec;
        }
        else
        {
          // Fractional stats are shown as percentages with one decimal; Atk and Hp are shown as
          // plain values.
          if (exec == "DamageCut")
          {
            string g = "<#2DFF2EFF>" + (item.DataPref.GetDamageCut(level) * 100f).ToString("F1") + "%</color>";
            s += g;
          }
          else if (exec == "DamageAddition")
          {
            string g = "<#2DFF2EFF>" + (item.DataPref.GetDamageAddition(level) * 100f).ToString("F1") + "%</color>";
            s += g;
          }
          else if (exec == "CDReduction")
          {
            string g = "<#2DFF2EFF>" + (item.DataPref.GetCDReduction(level) * 100f).ToString("F1") + "%</color>";
            s += g;
          }
          else if (exec == "Agi")
          {
            string g = "<#2DFF2EFF>" + (item.DataPref.GetAgi(level) * 100f).ToString("F1") + "%</color>";
            s += g;
          }
          else if (exec == "Atk")
          {
            string g = "<#2DFF2EFF>" + item.DataPref.GetAtk(level).ToString() + "</color>";
            s += g;
          }
          else if (exec == "Hp")
          {
            string g = "<#2DFF2EFF>" + item.DataPref.GetHP(level).ToString() + "</color>";
            s += g;
          }
          else if (exec.Contains("."))
          {
            string[] spl = exec.Split('.');
            BuffDataPref buffPref = (Resources.Load("Buffs/" + spl[0]) as GameObject).GetComponent<BuffDataPref>();
            if (spl[1] == "Life")
            {
              string g = "<#2DFF2EFF>" + buffPref.GetLife(level).ToString("F1") + "s</color>";
              s += g;
            }
            else if (spl[1] == "Param1")
            {
              float f = buffPref.GetParam1(level) * 100f;
              string g = "<#2DFF2EFF>" + f.ToString("0.0") + "%</color>";
              s += g;
            }
            else if (spl[1] == "Param2")
            {
              float f = buffPref.GetParam2(level) * 100f;
              string g = "<#2DFF2EFF>" + f.ToString("F1") + "%</color>";
              s += g;
            }
          }
        }
      }

      // The template is overwritten with the result, so LOCValue must be set again before another
      // Replace call.
      _LOCValue = s;
      Text.text = _LOCValue;
    }
    
    /// <summary>
    /// Same scheme for skills: 'power' is a percentage, 'param1' is a plain value, and buff fields
    /// use the skill's own level.
    /// </summary>
    public void Replace(SkillData skill)
    {
      string[] split = _LOCValue.Split('|');
      if (split == null || split.Length == 0)
        return;

      string s = String.Empty;
      for (int i = 0; i < split.Length; i++)
      {
        string exec = split[i];
        if (i % 2 == 0)
        {
          s += exec;
        }
        else
        {
          if (exec == "power")
          {
            string g = "<#2DFF2EFF>" + (skill.Power * 100f).ToString("F1") + "%</color>";
            s += g;
          }
          else if (exec == "param1")
          {
            string g = "<#2DFF2EFF>" + skill.Param1.ToString() + "</color>";
            s += g;
          }
          else if (exec.Contains("."))
          {
            string[] spl = exec.Split('.');
            BuffDataPref buffPref = (Resources.Load("Buffs/" + spl[0]) as GameObject).GetComponent<BuffDataPref>();
            if (spl[1] == "Life")
            {
              string g = "<#2DFF2EFF>" + buffPref.GetLife(skill.Level).ToString("F1") + "s</color>";
              s += g;
            }
            else if (spl[1] == "Param1")
            {
              float f = buffPref.GetParam1(skill.Level) * 100f;
              string g = "<#2DFF2EFF>" + f.ToString("0.0") + "%</color>";
              s += g;
            }
            else if (spl[1] == "Param2")
            {
              float f = buffPref.GetParam2(skill.Level) * 100f;
              string g = "<#2DFF2EFF>" + f.ToString("F1") + "%</color>";
              s += g;
            }
          }
        }
      }

      _LOCValue = s;
      Text.text = _LOCValue;
    }
  }
}
