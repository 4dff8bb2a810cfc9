/*
 * Indexes a UI hierarchy by lower-cased GameObject name and clones templates from it. Init walks
 * the tree once: objects tagged "Template" and their whole subtrees go into the template table,
 * and every other object goes into the child table. Each template is then hidden and moved
 * directly under the root. CreateFromTemplate clones a template under a parent, activates it, and
 * shifts its widget depths so its layering fits the new parent. The parameterless constructor
 * leaves the root unset, so lookups find nothing until Init runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class GUIManager
{
    #region Private Members
    private GameObject uiRoot_;
    /// <summary>
    /// Keyed by lower-cased name; a later template with the same name replaces the earlier one
    /// after a warning is logged.
    /// </summary>
    private Dictionary<string, NGUITemplate> templates = new Dictionary<string, NGUITemplate>();
    /// <summary>
    /// Every non-template object visited, the root included, keyed by lower-cased name; when names
    /// repeat, the one visited last in the depth-first walk wins.
    /// </summary>
    private Dictionary<string, GameObject> children = new Dictionary<string, GameObject>();
    #endregion
    #region Constructors
    /// <summary>
    /// ParentDepth is read while the tree is walked, before Init reparents the template. It is
    /// therefore the depth of the nearest ancestor widget where the template was authored, or 0
    /// when there is none.
    /// </summary>
    public class NGUITemplate
    {
        public GameObject Template;
        public int ParentDepth = 0;
        public NGUITemplate(GameObject templ)
        {
            Template = templ;
            var parent = FindParentWidget(Template);
            if (parent != null)
            {
                ParentDepth = parent.depth;
            }
        }
    }
    public GUIManager()
    {
    }
    public GUIManager(GameObject uiRoot)
    {
        Init(uiRoot);
    }
    #endregion
    #region Initialisation method
    /// <summary>
    /// Starts at the parent, not the object itself, and returns the first UIWidget found going up,
    /// or null at the top of the hierarchy.
    /// </summary>
    public static UIWidget FindParentWidget(GameObject go)
    {
        var parent = go.transform.parent;
        UIWidget result = null;
        while (parent != null && result == null)
        {
            result = parent.gameObject.GetComponent<UIWidget>();
            parent = parent.parent;
        }
        return result;
    }
    public GameObject UIRoot
    {
        get
        {
            return uiRoot_;
        }
    }
    public void Init(GameObject uiRoot)
    {
        uiRoot_ = uiRoot;
        ProcessTree(uiRoot.transform, uiRoot.transform, false);
        // Runs only after the whole walk, so every NGUITemplate has already recorded its authored
        // parent depth.
        foreach (var kvp in templates)
        {
            kvp.Value.Template.SetActive(false);
            // Assigning Transform.parent keeps the world position; CreateFromTemplate later copies
            // that position onto each clone.
            kvp.Value.Template.transform.parent = uiRoot.transform;
        }
    }
    #endregion
    #region Other methods
    public GameObject this[string id]
    {
        get
        {
            GameObject obj = null;
            children.TryGetValue(id.ToLower(), out obj);
            return obj;
        }
    }
    public GameObject GetTemplate(string id)
    {
        // Unlike the indexer, which returns null, an unknown name throws KeyNotFoundException
        // here.
        return templates[id.ToLower()].Template;
    }
    /// <summary>
    /// Once a Template-tagged node is reached, isProcessingTemplate stays true for its subtree, so
    /// its descendants are kept out of children. A nested Template-tagged descendant still becomes
    /// a template of its own. Example: Root/Panel/Row(Template)/Label gives children "root" and
    /// "panel" and the template "row"; Label is in neither table.
    /// </summary>
    private void ProcessTree(Transform trans, Transform parent, bool isProcessingTemplate)
    {
        var name = trans.name.ToLower();
        if (trans.tag == "Template")
        {
            if (templates.ContainsKey(name))
            {
                Debug.LogWarning("Duplicate for UITemplate: " + name);
            }
            templates[name] = new NGUITemplate(trans.gameObject);
            isProcessingTemplate = true;
        }

        if (isProcessingTemplate == false)
        {
            children[name] = trans.gameObject;
        }
        foreach (Transform child in trans)
        {
            ProcessTree(child, parent, isProcessingTemplate);
        }
    }
    public bool HasTemplate(string templateName)
    {
        templateName = templateName.ToLower();
        return templates.ContainsKey(templateName);
    }
    public GameObject CreateFromTemplate(string templateName)
    {
        return CreateFromTemplate(this.UIRoot, templateName);
    }
    /// <summary>
    /// A null parent falls back to the root; an unknown template name throws.
    /// </summary>
    public GameObject CreateFromTemplate(GameObject parent, string templateName)
    {
        templateName = templateName.ToLower();
        var template = templates[templateName];

        if (parent == null)
        {
            parent = uiRoot_;
        }
		
        var obj = NGUITools.AddChild(parent, template.Template);
        // Places the clone at the template's world position rather than where AddChild put it.
        obj.transform.position = template.Template.transform.position;
        // Templates are stored inactive, so the clone starts inactive and must be switched on.
        obj.SetActive(true);

        var parentWidget = FindParentWidget(obj);
        if (parentWidget != null)
        {
            // Example: a template authored under a depth-5 widget and cloned under a depth-12
            // widget gets a delta of 7. Every widget in the clone moves up by 7 and keeps its
            // relative order.
            var deltaDepth = parentWidget.depth - template.ParentDepth;
            if (deltaDepth != 0)
            {
                obj.AdjustNGUIWidgetDepth(deltaDepth);
            }
        }
        ToggleAllConditional(obj.transform);
        return obj;
    }
    /// <summary>
    /// Only ever activates objects carrying Conditional, whatever their saved state; it never
    /// deactivates anything.
    /// </summary>
    private void ToggleAllConditional(Transform trans)
    {
        var conditional = trans.GetComponent<Conditional>();
        if (conditional != null)
        {
            trans.gameObject.SetActive(true);
        }

        foreach (Transform child in trans)
        {
            ToggleAllConditional(child);
        }
    }
    /// <summary>
    /// Target must be non-null; the UnitHUD is added to the new clone.
    /// </summary>
    public GameObject CreateHUDFromTemplate(GameObject parent, string templateName, GameObject target, Vector3 offset = new Vector3())
    {
        var obj = CreateFromTemplate(parent, templateName);
        var hud = obj.AddComponent<UnitHUD>();
        hud.target = target.transform;
        hud.Offset = offset;

        return obj;
    }
    public void SetJSONDataSource(SimpleJSON.JSONClass data)
    {
        uiRoot_.SetJSONDataSource(data);
    }
    public void SetActive(bool value)
    {
        if (uiRoot_ != null)
        {
            if (value)
            {
                uiRoot_.GUIMoveIn();
            }
            else
            {
                uiRoot_.GUIMoveOut();
            }
        }

        // Showing forces every template inactive again after the move-in.
        if (value)
        {
            // Toggle off all templates
            foreach (var template in templates)
            {
                template.Value.Template.SetActive(false);
            }
        }
    }
    public void UpdateUILayout()
    {
        if (uiRoot_ != null)
        {
            uiRoot_.UpdateUILayout();
        }
    }
    /// <summary>
    /// A prefab with a UIRoot component is instantiated on its own at the top of the scene; any
    /// other prefab is added as a child of uiRoot. Each GEAnim found in the result then records its
    /// original settings.
    /// </summary>
    public static GameObject LoadUI(GameObject uiRoot, string uiName)
    {
        var uiResource = Resources.Load(uiName, typeof(GameObject)) as GameObject;
        GameObject ui = null;
        if (uiResource.GetComponent<UIRoot>() != null)
        {
            // Is a standalone UIRoot object
            ui = (GameObject)UnityEngine.Object.Instantiate(uiResource);
        }
        else
        {
            ui = NGUITools.AddChild(uiRoot, uiResource);
        }

        var geAnimComponents = ui.GetComponentsInChildren<GEAnim>();
        foreach (var geAnim in geAnimComponents)
        {
            geAnim.InitOriginalSettings();
        }

        return ui;
    }
    #endregion
}
