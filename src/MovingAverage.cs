/// <summary>
/// Keeps the last size values in a ring buffer; unfilled slots stay zero, so dividing by count
/// gives the mean of the values added so far.
/// </summary>
public class MovingAverage
{
    private float[] samples;
    private int index;
    private int count;

    public MovingAverage(int size)
    {
        samples = new float[size];
    }

    public void Add(float value)
    {
        samples[index] = value;
        index = (index + 1) % samples.Length;
        if (count < samples.Length) count++;
    }

    public float Average()
    {
        float sum = 0f;
        for (int i = 0; i < samples.Length; i++)
        {
            sum += samples[i];
        }
        sum /= count > 0 ? count : 1;
        return sum;
    }
}
