/*
 * Fills a HUD progress bar every frame with the health fraction of the Enemy found above the HUD's
 * target.
 */
using UnityEngine;
using ES2Types;

public class UpdateEnemyHealthBar : MonoBehaviour 
{
    private Enemy unit;

    void Start()
    {
        unit = gameObject.GetComponent<UnitHUD>().target.GetComponentInParent<Enemy>();
    }

    void Update()
    {
        gameObject.SetProgress( (float)unit.Health / (float)unit.MaxHealth );
    }
}
