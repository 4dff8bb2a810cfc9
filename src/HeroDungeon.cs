/*
 * Builds a gallery of enemies that have DungeonSpeeches. Bosses get one EpicCell each, and after a
 * divider the other enemies are paired two per NormalCell, top slot then bottom slot. An enemy's
 * character prefab and speech bubbles appear only once it has been killed at least once, or when
 * ShowAll is set; otherwise only its name is shown. Each shown enemy starts a repeating coroutine
 * chain that pops random speech bubbles at its Speech anchor.
 */
using System;
using UnityEngine;
using SimpleJSON;
using System.Collections.Generic;
using System.Collections;

public class HeroDungeon : GUIManagerComponent
{
    /// <summary>
    /// When true, every listed enemy is shown regardless of its kill count.
    /// </summary>
    public bool ShowAll;

    void Start()
    {
        var table = uiManager_["Table"];

        List<JSONNode> epics = new List<JSONNode>();
        List<JSONNode> regulars = new List<JSONNode>();
        foreach (var kv in Game.Enemies)
        {
            // Enemies without speeches are left out of both lists.
            if (kv.Value["DungeonSpeeches"].Count > 0)
            {
                if (kv.Value["IsBoss"].GetBool(false))
                    epics.Add(kv.Value);
                else
                    regulars.Add(kv.Value);
            }
        }

        foreach (var enemy in epics)
        {
            GameObject sprite = null;
            var epicId = enemy.AsObject.ID;
            var epicCell = uiManager_.CreateFromTemplate(table, "EpicCell");
            epicCell.FindChild("Name").SetText(enemy["Name"].GetString(epicId));

            if (Game.GameData.EnemiesKilled[epicId] > 0 || ShowAll)
            {
                sprite = Utilities.CreateFromPrefab("Characters/" + epicId);
                sprite.transform.SetParent(epicCell.FindChild("Top").transform, false);
                // Scaling depends on the bounds' horizontal half-width. Below 0.1 the parent Top
                // object is doubled, above 0.3 it is shrunk to 0.85, and in between it is left
                // unchanged.
                var ex = sprite.GetBounds().extents.x;
                if (ex < 0.1)
                    sprite.transform.parent.localScale *= 2;
                else if (ex > 0.3)
                    sprite.transform.parent.localScale *= 0.85f;

                // Bosses are raised by half their PreferredElevation.
                sprite.transform.localPosition += new Vector3(0, enemy["PreferredElevation"].GetFloat(0) * 0.5f);
                sprite.SetLayerRecursively("UI");
                foreach (var renderer in sprite.GetComponentsInChildren<SpriteRenderer>())
                {
                    renderer.gameObject.Offset(-2000);
                    renderer.SortByPosition();
                }
                CreateSpeeches(epicCell.FindChild("Speech"), enemy);
            }
        }

        uiManager_.CreateFromTemplate(table, "Divider");
        GameObject cell = null;
        foreach (var enemy in regulars)
        {
            GameObject sprite = null;
            bool show = Game.GameData.EnemiesKilled[enemy.AsObject.ID] > 0 || ShowAll;
            GameObject speech = null;
            // When no cell is open, this enemy starts a new cell in the top slot. The next enemy
            // fills the bottom slot and closes the cell, so an odd count leaves the last bottom
            // slot empty. Names are set even for hidden enemies.
            if (cell == null)
            {
                cell = uiManager_.CreateFromTemplate(table, "NormalCell");
                if (show)
                {
                    sprite = Utilities.CreateFromPrefab("Characters/" + enemy.AsObject.ID);
                    var top = cell.FindChild("Top");
                    speech = top.FindChild("Speech");
                    sprite.transform.SetParent(top.transform, false);
                }
                cell.FindChild("TopName").SetText(enemy["Name"].GetString(enemy.AsObject.ID));
            }
            else
            {
                if (show)
                {
                    sprite = Utilities.CreateFromPrefab("Characters/" + enemy.AsObject.ID);
                    var bottom = cell.FindChild("Bottom");
                    speech = bottom.FindChild("Speech");
                    sprite.transform.SetParent(bottom.transform, false);
                }
                cell.FindChild("BottomName").SetText(enemy["Name"].GetString(enemy.AsObject.ID));
                cell = null;
            }
            if (show)
            {
                // Regular enemies with any positive elevation are raised by a fixed 0.5 rather
                // than a scaled amount.
                if (enemy["PreferredElevation"].GetFloat(0) > 0)
                {
                    sprite.transform.localPosition += new Vector3(0, 0.5f);
                }
                sprite.SetLayerRecursively("UI");

                foreach (var renderer in sprite.GetComponentsInChildren<SpriteRenderer>())
                {
                    renderer.gameObject.Offset(-2000);
                    renderer.SortByPosition();
                }
                CreateSpeeches(speech, enemy);
            }
        }

        uiManager_["Scroll View"].UpdateUILayout();
    }

    void CreateSpeeches(GameObject go, JSONNode data)
    {
        data = data["DungeonSpeeches"];
        // The first bubble comes after a random delay drawn from TDMath.Random(50). Every later
        // bubble follows 50 seconds after the previous one.
        float delay = 50f;
        StartCoroutine(ShowSpeech(go, data, TDMath.Random((int)delay), delay));
    }

    IEnumerator ShowSpeech(GameObject go, JSONNode data, float delay, float additionalDelay)
    {
        yield return new WaitForSeconds(delay);

        // The bubble is parented to ScrollViewRoot and placed at the anchor's world position, with
        // one speech picked at random.
        var sb = uiManager_.CreateFromTemplate(uiManager_["ScrollViewRoot"], "SpeechBubble").SetText(data[TDMath.Random(data.Count)].Value);
        sb.transform.position = go.transform.position;
        // Each bubble schedules the next one by starting a new coroutine that waits
        // additionalDelay, so the chain keeps repeating.
        StartCoroutine(ShowSpeech(go, data, additionalDelay, additionalDelay));
    }
}
