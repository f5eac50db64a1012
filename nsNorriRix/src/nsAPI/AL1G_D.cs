/*
 * Keeps the whole base API but builds an AL1G_D hardware board through the overridden
 * CreateObjects.
 */
namespace nsNorriRix.nsAPI {
	public class AL1G_D : AL1G {
		public AL1G_D() : this(0) {}

		public AL1G_D(int boardnumber) : base(boardnumber) {}

		protected override void CreateObjects(int boardnumber) {
			board = new nsHardware.nsAL1G.AL1G_D(boardnumber);
			m_APHW = new nsHardware.AcqParams_AL1G(board);
			m_AP = new AcqParams_AL1G();
		}
	}
}
