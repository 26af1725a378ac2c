/*
 * Scrolls the main texture on two renderers in opposite directions, with a drift direction that
 * changes slowly over time. Every 10 seconds, starting after 1 second, new random x and y rates
 * between -0.1 and 0.1 are picked and blended in over 5 seconds. Because each blend ends before
 * the next pick, the x and y coroutines never overlap.
 */
using UnityEngine;
using System.Collections;

 public class scrolling : MonoBehaviour
 {
     public float scrollSpeed = 0.02f;
     public Renderer rend;
     public Renderer rend2;
     private float xMod;
     private float yMod;
     private Vector2 drift;
     // Use this for initialization
     void Start()
     {
         // Replaces any inspector value for rend with this object's own renderer; rend2 still has
         // to be assigned externally.
         rend = GetComponent<Renderer>();
         InvokeRepeating("rCall", 1.0f, 10);
     }
     void rCall()
     {
         float rx;
         rx = Random.Range(-0.1f, 0.1f);
         StartCoroutine(ChangeX(xMod, rx));
         float ry;
         ry = Random.Range(-0.1f, 0.1f);
         StartCoroutine(ChangeY(yMod, ry));
     }
     // Update is called once per frame
     void LateUpdate()
     {

         float offset = Time.deltaTime * scrollSpeed;
         // Drift grows by deltaTime × scrollSpeed × rate; at the defaults, a rate of 0.1 adds
         // 0.002 UV units per second.
         drift += new Vector2(offset * xMod, offset * yMod);
         rend.material.SetTextureOffset("_MainTex", drift);
         rend2.material.SetTextureOffset("_MainTex", -drift);


     }

     IEnumerator ChangeX(float oldValue, float newValue)
     {
         for (float t = 0.0f; t < 5f; t += Time.deltaTime)
         {
             // Interpolates from the value current at pick time, so a change in direction eases in
             // rather than jumping.
             xMod = Mathf.Lerp(oldValue, newValue, t / 5f);
             yield return null;
         }
         xMod = newValue;
     }
     IEnumerator ChangeY(float oldValue, float newValue)
     {
         for (float t = 0.0f; t < 5f; t += Time.deltaTime)
         {
             yMod = Mathf.Lerp(oldValue, newValue, t / 5f);
             yield return null;
         }
         yMod = newValue;
     }
 }
