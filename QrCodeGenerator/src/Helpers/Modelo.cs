/*
 * Describes a layout model: a description, its regions and a map of views to content, plus preview
 * and screen sizes that the setters push down to every region.
 */
using QrCodeGenerator.Enumerates;
using QrCodeGenerator.Core.DrawingCore;
using QrCodeGenerator.Model;
using SkiaSharp;
using System.Collections.Generic;
using System.Linq;

namespace QrCodeGenerator.Helpers
{
    public class Modelo
    {
        private SKSize dimensaoPreview;
        private SKSize dimensaoTela;
        private ModeloGrade enumModelo;

        public string Descricao { get; set; }
        public List<Regiao> Regioes { get; set; }

        public Dictionary<View, TotemDalvitixConteudo> Conteudos { get; set; }

        public SKSize DimensaoPreview { 
            get { return dimensaoPreview; } 
            // Each region gets the new size with width and height truncated to whole numbers
            // (320.7 becomes 320); regions assigned after this set are not updated, so set Regioes
            // first.
            set 
            { 
                if(Regioes != null && Regioes.Count > 0)
                {
                    foreach (var v in Regioes)
                    {
                        v.DimensaoPreview = new SKSize((int)value.Width, (int)value.Height);
                    }
                }
                
                dimensaoPreview = value;
            }
        }

        public SKSize DimensaoTela
        {
            get
            {
                return dimensaoTela;
            }
            // Same propagation as DimensaoPreview, for the screen size.
            set
            {
                if (Regioes != null && Regioes.Count > 0)
                {
                    foreach (var v in Regioes)
                    {
                        v.DimensaoTela = new SKSize((int)value.Width, (int)value.Height);
                    }
                }

                dimensaoTela = value;
            }
        }

        public ModeloGrade EnumModelo 
        { 
            get
            {
                return enumModelo;
            }
            set 
            {
                enumModelo = value;
            }
        }

        public override string ToString()
        {
            return this.Descricao; //define oq deve aparecer no comboBox
        }

        /// <summary>
        /// True when any region has AreaPercentualContemFloat set; Regioes must not be null, since
        /// Where throws on a null source.
        /// </summary>
        public bool RegioesContemFloat()
        {
            return Regioes.Where(r => r.AreaPercentualContemFloat == true).FirstOrDefault() is not null;
        }

        public Modelo() { }
        /// <summary>
        /// Copies description and grid model only; Regioes is the same list object, so changes to
        /// regions affect both models, while the sizes and Conteudos are left unset.
        /// </summary>
        public Modelo(Modelo modelo)
        {
            Descricao = modelo.Descricao;
            EnumModelo = modelo.EnumModelo;
            Regioes = modelo.Regioes;
        }
    }
}
