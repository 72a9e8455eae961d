/*
 * A pooled beam that waits out a sleep delay and then slides down 12 units. It holds in place
 * while its alpha fades to zero over pauseTime, finishing when lifeTime reaches startLifeTime. On
 * finish it sets finished and, if destroyOnFinish is set, returns itself to its ObjectPool or is
 * destroyed. SetRange stretches its width to match a range.
 */
using UnityEngine;

public class BeamParticle : MonoBehaviour
{
    public float lifeTime; // the current life time
    public float startLifeTime;// the maximum life time
    public float sleepTime;// this is how long to keep the item asleep
    public float pauseTime;// this is a bit of a rename of the light phase adjust
    public bool finished;// this is set from outside the code and is here just for other code to refer to
    public bool destroyOnFinish;

    public ObjectPool pool;

    public float range; // not actually used here but this is not holding on to pool objects from other stuff so might use it

    private float startY, descentY = 12.0f;// the starting Y and the change I need to see it come down

    // Use this for initialization
    void Start()
    {
        startY = transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {

        // Keeps the fade phase no longer than the whole life.
        if(pauseTime > startLifeTime)// if this happens something will be broken and I feel we should see that
        {
            pauseTime = startLifeTime;
        }

        // handle sleeping group if needed, start out asleep
        if (sleepTime >= 0.0f)
        {
            // Nothing moves while sleepTime is 0 or more.
            sleepTime -= Time.deltaTime;
            return;
        }

        if (lifeTime == 0.0f) startY = transform.position.y;// take the height where this run begins
        lifeTime += Time.deltaTime;
        
        if(lifeTime > startLifeTime)
        {
            lifeTime = startLifeTime;
            finished = true;
            if(destroyOnFinish)
            {
                HandleDestroy();
            }
            return;
        }

        // Example: with startLifeTime 3 and pauseTime 1, the beam descends 12 units over the first
        // 2 s (6 per second). At lifeTime 2.5 it is halfway through the fade, so alpha is 0.5.
        float downLifeTime = Mathf.Min(lifeTime, startLifeTime - pauseTime);
        Vector3 pos = transform.position;
        pos.y = startY - (downLifeTime / (startLifeTime - pauseTime) * descentY);
        transform.position = pos;
        if(lifeTime > downLifeTime)// need to fade it out
        {
            float pausedTime = (lifeTime - downLifeTime) / pauseTime;
            Color c = renderer.material.color;
            c.a = 1.0f - (pausedTime);
            renderer.material.color = c;
        }
    }
    // made this it's own function to make changing this easier in the future possibly
    public void SetRange(int r)
    {
        range = r;
        Vector3 scale = transform.localScale;
        // Width is half the range, so a range of 4 gives an x scale of 2.
        scale.x = range * 0.5f;
        transform.localScale = scale;
    }
    void StoreInPool()
    {
        pool.Store(gameObject);
    }
    public void HandleDestroy()
    {
        // Zeroing the lifetimes means a reused instance must be given a new startLifeTime before
        // it runs again.
        startLifeTime = 0.0f;
        lifeTime = 0.0f;
        if(pool != null)
        {
            // Alpha goes back to fully opaque before pooling so a reused beam is not invisible.
            Color c = renderer.material.color;
            c.a = 1.0f;
            renderer.material.color = c;
            StoreInPool();
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
