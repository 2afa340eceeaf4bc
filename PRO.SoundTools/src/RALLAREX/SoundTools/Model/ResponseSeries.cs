/*
 * Plain data holder that pairs a list of response sets with one gain value.
 */
using System.Collections.Generic;

namespace RALLAREX.SoundTools.Model
{
    public class ResponseSeries
    {
        public List<ResponseSet> Responses;

        public double Gain;
    }



}
