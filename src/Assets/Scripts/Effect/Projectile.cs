/*
 * Flies a pooled effect object at a target with iTween. It rotates the object to face the target
 * and puts it and its children on the Effect layer. After flyTime it either returns the object to
 * the pool or, when hasRemain is set, leaves it for MoveForward, StickToHitPosition or
 * ReturnToPool to finish. Shoot must run first, since it records the miss point and hit target
 * those methods use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Projectile : MonoBehaviour
{
    public float flyTime;
    public iTween.EaseType easeType;
    public bool hasRemain;

    Vector3 missPoint;

    Transform hitPosition;
    //-----------------------------------------
    public void Shoot(Transform destination)
    {
        StartCoroutine(IE_Shoot(destination));
    }
    //-----------------------------------------
    IEnumerator IE_Shoot(Transform destination)
    {
        hitPosition = destination;

        ChangeLayersRecursively(this.transform, "Effect");
        
        Vector3 toDestination = destination.position - this.transform.position;
        // The miss point is four times the offset from the start: from (0,0) toward a target at
        // (2,1) it lands at (8,4), three offsets past the target.
        missPoint = this.transform.position + toDestination * 4;

        // Rotates around z only; an offset of (2,1) gives about 26.6 degrees.
        float angle = Mathf.Atan2(toDestination.y, toDestination.x) * Mathf.Rad2Deg;
        this.transform.localEulerAngles = new Vector3(0f,0f, angle);

        iTween.MoveTo(this.gameObject, iTween.Hash("x", destination.position.x, "y", destination.position.y, "z", -26f,
            "Time", flyTime, "EaseType", easeType));

        yield return new WaitForSeconds(flyTime);

        if(!hasRemain)
            ReturnToPool();
    }
    //-----------------------------------------
    public void ReturnToPool()
    {
        // Removal from the GameManager list happens alongside pooling, so a kept projectile must
        // end here to leave that list.
        ObjectPool.Instance.PushToPool(this.gameObject);
        GameManager.Instance.projectiles.Remove(this);                    
    }
    //----------------------------------------
    public void ChangeLayersRecursively(Transform trans, string name)
    {
        trans.gameObject.layer = LayerMask.NameToLayer(name);
        foreach (Transform child in trans)
        {
            ChangeLayersRecursively(child, name);
        }
    }
    //----------------------------------------
    public void MoveForward()
    {
        iTween.MoveTo(this.gameObject, iTween.Hash("x", missPoint.x, "y", missPoint.y, "z", -26f,
          "Time", 0.4f));
    }
    //----------------------------------------
    public void StickToHitPosition()
    {
        transform.SetParent(hitPosition);
        transform.localPosition = new Vector3(0, 0, -1);
    }
}
