public class MovingAverage
{
    private float[] samples;
    private int index;

    public MovingAverage(int size)
    {
        samples = new float[size];
    }

    public void Add(float value)
    {
        samples[index] = value;
        index = (index + 1) % samples.Length;
    }

    public float Average()
    {
        float sum = 0f;
        for (int i = 0; i < samples.Length; i++)
        {
            sum += samples[i];
        }
        sum /= samples.Length;
        return sum;
    }
}
