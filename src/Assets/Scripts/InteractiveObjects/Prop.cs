/*
 * Shows only the prop at the given index, after hiding every entry in props.
 */
using UnityEngine;
using System.Collections.Generic;

public class Prop : MonoBehaviour
{
    public List<GameObject> props;

    public void SetProp(int propNumber)
    {
        for (int i = 0; i < props.Count; i++)
            props[i].gameObject.SetActive(false);

        props[propNumber].SetActive(true);
    }
}
