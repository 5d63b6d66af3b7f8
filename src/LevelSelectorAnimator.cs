/*
 * Turns a pad's gears in step with its horizontal position and can swap one of its arrows to a
 * disabled mesh.
 */
using UnityEngine;

public class LevelSelectorAnimator : MonoBehaviour
{
    public GameObject[] gears;
    public GameObject[] arrows;
    public Mesh disabledArrows;

    public void movePad()
    {
        float padX = transform.position.x;
        for ( int i = 0; i < gears.Length; i++ )
        {
            // Gear angle follows pad x at 110 degrees per unit, with the first two gears turning
            // the opposite way.
            gears[i].transform.rotation = Quaternion.Euler( new Vector3(-90,padX * (i < 2 ? -110 : 110), 0));
        }
    }

    public void disable(int i){
        arrows[i].GetComponent<MeshFilter>().mesh = disabledArrows;
    }
}
