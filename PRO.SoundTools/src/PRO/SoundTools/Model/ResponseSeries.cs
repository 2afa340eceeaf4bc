/*
 * Pairs a list of ResponseSet entries with one gain value.
 */
using System.Collections.Generic;

namespace PRO.SoundTools.Model
{
    public class ResponseSeries
    {
        public List<ResponseSet> Responses;
        public double Gain;
    }
}
