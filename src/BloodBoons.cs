namespace Teeth
{
    // The boons taken at blood altars, running for the rest of the run.
    public class BloodBoons
    {
        private readonly RunController m_Run;

        // No boons are taken until the altars' filling is written (issue 7).
        public BloodBoons(RunController run)
        {
            m_Run = run;
        }

        public void Tick(float dt) { }
    }
}
