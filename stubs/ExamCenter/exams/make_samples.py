#!/usr/bin/env python3
"""Writes the start documents of the sample packages (tiny hand-written OOXML files).

Run from this folder: python3 make_samples.py
"""
import zipfile

CT = '<?xml version="1.0" encoding="UTF-8" standalone="yes"?>\n'
REL = "http://schemas.openxmlformats.org/officeDocument/2006/relationships"
PKG_REL = "http://schemas.openxmlformats.org/package/2006/relationships"


def types(defaults_extra, overrides):
    items = ['<Default Extension="rels" ContentType="application/vnd.openxmlformats-package.relationships+xml"/>',
             '<Default Extension="xml" ContentType="application/xml"/>'] + defaults_extra
    items += [f'<Override PartName="{p}" ContentType="{t}"/>' for p, t in overrides]
    items += ['<Override PartName="/docProps/core.xml" ContentType="application/vnd.openxmlformats-package.core-properties+xml"/>',
              '<Override PartName="/docProps/app.xml" ContentType="application/vnd.openxmlformats-officedocument.extended-properties+xml"/>']
    return CT + '<Types xmlns="http://schemas.openxmlformats.org/package/2006/content-types">' + "".join(items) + "</Types>"


def rels(items):
    body = "".join(f'<Relationship Id="{i}" Type="{t}" Target="{target}"/>' for i, t, target in items)
    return CT + f'<Relationships xmlns="{PKG_REL}">{body}</Relationships>'


def root_rels(main):
    return rels([("rId1", REL + "/officeDocument", main),
                 ("rId2", "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties", "docProps/core.xml"),
                 ("rId3", REL + "/extended-properties", "docProps/app.xml")])


def core(title):
    return CT + ('<cp:coreProperties xmlns:cp="http://schemas.openxmlformats.org/package/2006/metadata/core-properties" '
                 'xmlns:dc="http://purl.org/dc/elements/1.1/" xmlns:dcterms="http://purl.org/dc/terms/" '
                 'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance">'
                 f'<dc:title>{title}</dc:title><dc:creator>Nguyễn Văn An</dc:creator>'
                 '<cp:lastModifiedBy>Nguyễn Văn An</cp:lastModifiedBy>'
                 '<dcterms:created xsi:type="dcterms:W3CDTF">2026-01-05T08:00:00Z</dcterms:created></cp:coreProperties>')


def app(name):
    return CT + ('<Properties xmlns="http://schemas.openxmlformats.org/officeDocument/2006/extended-properties">'
                 f'<Application>{name}</Application><Company>Công ty Minh Phát</Company></Properties>')


def write(path, parts):
    with zipfile.ZipFile(path, "w", zipfile.ZIP_DEFLATED) as z:
        for name, text in parts:
            z.writestr(zipfile.ZipInfo(name, (2026, 1, 5, 8, 0, 0)), text, zipfile.ZIP_DEFLATED)


W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main"


def docx(path, title, paragraphs):
    body = "".join(f'<w:p><w:r><w:t xml:space="preserve">{p}</w:t></w:r></w:p>' for p in paragraphs)
    document = CT + (f'<w:document xmlns:w="{W}"><w:body>{body}'
                     '<w:sectPr><w:pgSz w:w="11906" w:h="16838"/>'
                     '<w:pgMar w:top="1440" w:right="1440" w:bottom="1440" w:left="1440" w:header="708" w:footer="708" w:gutter="0"/>'
                     '</w:sectPr></w:body></w:document>')
    write(path, [
        ("[Content_Types].xml", types([], [("/word/document.xml", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml")])),
        ("_rels/.rels", root_rels("word/document.xml")),
        ("word/document.xml", document),
        ("docProps/core.xml", core(title)),
        ("docProps/app.xml", app("Microsoft Office Word")),
    ])


S = "http://schemas.openxmlformats.org/spreadsheetml/2006/main"


def xlsx(path, title, rows):
    def cell(ref, value):
        if isinstance(value, str):
            return f'<c r="{ref}" t="inlineStr"><is><t>{value}</t></is></c>'
        return f'<c r="{ref}"><v>{value}</v></c>'
    sheet_rows = "".join(
        f'<row r="{r}">' + "".join(cell(f"{chr(65 + c)}{r}", v) for c, v in enumerate(values) if v is not None) + "</row>"
        for r, values in enumerate(rows, start=1))
    sheet = CT + f'<worksheet xmlns="{S}"><sheetData>{sheet_rows}</sheetData></worksheet>'
    workbook = CT + (f'<workbook xmlns="{S}" xmlns:r="{REL}"><sheets>'
                     '<sheet name="Sheet1" sheetId="1" r:id="rId1"/></sheets></workbook>')
    styles = CT + (f'<styleSheet xmlns="{S}"><fonts count="1"><font><sz val="11"/><name val="Calibri"/></font></fonts>'
                   '<fills count="2"><fill><patternFill patternType="none"/></fill><fill><patternFill patternType="gray125"/></fill></fills>'
                   '<borders count="1"><border><left/><right/><top/><bottom/><diagonal/></border></borders>'
                   '<cellStyleXfs count="1"><xf numFmtId="0" fontId="0" fillId="0" borderId="0"/></cellStyleXfs>'
                   '<cellXfs count="1"><xf numFmtId="0" fontId="0" fillId="0" borderId="0" xfId="0"/></cellXfs>'
                   '<cellStyles count="1"><cellStyle name="Normal" xfId="0" builtinId="0"/></cellStyles></styleSheet>')
    write(path, [
        ("[Content_Types].xml", types([], [
            ("/xl/workbook.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml"),
            ("/xl/worksheets/sheet1.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.worksheet+xml"),
            ("/xl/styles.xml", "application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml")])),
        ("_rels/.rels", root_rels("xl/workbook.xml")),
        ("xl/workbook.xml", workbook),
        ("xl/_rels/workbook.xml.rels", rels([("rId1", REL + "/worksheet", "worksheets/sheet1.xml"),
                                             ("rId2", REL + "/styles", "styles.xml")])),
        ("xl/worksheets/sheet1.xml", sheet),
        ("xl/styles.xml", styles),
        ("docProps/core.xml", core(title)),
        ("docProps/app.xml", app("Microsoft Excel")),
    ])


A = "http://schemas.openxmlformats.org/drawingml/2006/main"
P = "http://schemas.openxmlformats.org/presentationml/2006/main"
NS = f'xmlns:a="{A}" xmlns:r="{REL}" xmlns:p="{P}"'
GROUP = ('<p:nvGrpSpPr><p:cNvPr id="1" name=""/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr>'
         '<p:grpSpPr><a:xfrm><a:off x="0" y="0"/><a:ext cx="0" cy="0"/><a:chOff x="0" y="0"/><a:chExt cx="0" cy="0"/></a:xfrm></p:grpSpPr>')
THEME = (CT + f'<a:theme xmlns:a="{A}" name="Office"><a:themeElements><a:clrScheme name="Office">'
         '<a:dk1><a:sysClr val="windowText" lastClr="000000"/></a:dk1><a:lt1><a:sysClr val="window" lastClr="FFFFFF"/></a:lt1>'
         '<a:dk2><a:srgbClr val="44546A"/></a:dk2><a:lt2><a:srgbClr val="E7E6E6"/></a:lt2>'
         '<a:accent1><a:srgbClr val="4472C4"/></a:accent1><a:accent2><a:srgbClr val="ED7D31"/></a:accent2>'
         '<a:accent3><a:srgbClr val="A5A5A5"/></a:accent3><a:accent4><a:srgbClr val="FFC000"/></a:accent4>'
         '<a:accent5><a:srgbClr val="5B9BD5"/></a:accent5><a:accent6><a:srgbClr val="70AD47"/></a:accent6>'
         '<a:hlink><a:srgbClr val="0563C1"/></a:hlink><a:folHlink><a:srgbClr val="954F72"/></a:folHlink></a:clrScheme>'
         '<a:fontScheme name="Office"><a:majorFont><a:latin typeface="Calibri Light"/><a:ea typeface=""/><a:cs typeface=""/></a:majorFont>'
         '<a:minorFont><a:latin typeface="Calibri"/><a:ea typeface=""/><a:cs typeface=""/></a:minorFont></a:fontScheme>'
         '<a:fmtScheme name="Office"><a:fillStyleLst>' + '<a:solidFill><a:schemeClr val="phClr"/></a:solidFill>' * 3 +
         '</a:fillStyleLst><a:lnStyleLst>' + '<a:ln w="6350"><a:solidFill><a:schemeClr val="phClr"/></a:solidFill></a:ln>' * 3 +
         '</a:lnStyleLst><a:effectStyleLst>' + '<a:effectStyle><a:effectLst/></a:effectStyle>' * 3 +
         '</a:effectStyleLst><a:bgFillStyleLst>' + '<a:solidFill><a:schemeClr val="phClr"/></a:solidFill>' * 3 +
         '</a:bgFillStyleLst></a:fmtScheme></a:themeElements></a:theme>')


def title_shape(text):
    return ('<p:sp><p:nvSpPr><p:cNvPr id="2" name="Title 1"/><p:cNvSpPr><a:spLocks noGrp="1"/></p:cNvSpPr>'
            '<p:nvPr><p:ph type="title"/></p:nvPr></p:nvSpPr><p:spPr/>'
            f'<p:txBody><a:bodyPr/><a:lstStyle/><a:p><a:r><a:rPr lang="vi-VN"/><a:t>{text}</a:t></a:r></a:p></p:txBody></p:sp>')


def pptx(path, title, slide_titles):
    master = CT + (f'<p:sldMaster {NS}><p:cSld><p:spTree>{GROUP}</p:spTree></p:cSld>'
                   '<p:clrMap bg1="lt1" tx1="dk1" bg2="lt2" tx2="dk2" accent1="accent1" accent2="accent2" accent3="accent3" '
                   'accent4="accent4" accent5="accent5" accent6="accent6" hlink="hlink" folHlink="folHlink"/>'
                   '<p:sldLayoutIdLst><p:sldLayoutId id="2147483649" r:id="rId1"/></p:sldLayoutIdLst></p:sldMaster>')
    layout = CT + (f'<p:sldLayout {NS} type="title" preserve="1"><p:cSld name="Title Slide"><p:spTree>{GROUP}'
                   '<p:sp><p:nvSpPr><p:cNvPr id="2" name="Title 1"/><p:cNvSpPr><a:spLocks noGrp="1"/></p:cNvSpPr>'
                   '<p:nvPr><p:ph type="title"/></p:nvPr></p:nvSpPr>'
                   '<p:spPr><a:xfrm><a:off x="838200" y="2130425"/><a:ext cx="10515600" cy="1470025"/></a:xfrm></p:spPr>'
                   '<p:txBody><a:bodyPr/><a:lstStyle/><a:p><a:endParaRPr lang="vi-VN"/></a:p></p:txBody></p:sp>'
                   '</p:spTree></p:cSld><p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sldLayout>')
    slide_ids = "".join(f'<p:sldId id="{256 + i}" r:id="rId{i + 2}"/>' for i in range(len(slide_titles)))
    presentation = CT + (f'<p:presentation {NS} saveSubsetFonts="1">'
                         '<p:sldMasterIdLst><p:sldMasterId id="2147483648" r:id="rId1"/></p:sldMasterIdLst>'
                         f'<p:sldIdLst>{slide_ids}</p:sldIdLst>'
                         '<p:sldSz cx="12192000" cy="6858000"/><p:notesSz cx="6858000" cy="9144000"/></p:presentation>')
    n = len(slide_titles)
    parts = [
        ("[Content_Types].xml", types([], [
            ("/ppt/presentation.xml", "application/vnd.openxmlformats-officedocument.presentationml.presentation.main+xml"),
            ("/ppt/slideMasters/slideMaster1.xml", "application/vnd.openxmlformats-officedocument.presentationml.slideMaster+xml"),
            ("/ppt/slideLayouts/slideLayout1.xml", "application/vnd.openxmlformats-officedocument.presentationml.slideLayout+xml"),
            ("/ppt/theme/theme1.xml", "application/vnd.openxmlformats-officedocument.theme+xml")]
            + [(f"/ppt/slides/slide{i + 1}.xml", "application/vnd.openxmlformats-officedocument.presentationml.slide+xml") for i in range(n)])),
        ("_rels/.rels", root_rels("ppt/presentation.xml")),
        ("ppt/presentation.xml", presentation),
        ("ppt/_rels/presentation.xml.rels", rels([("rId1", REL + "/slideMaster", "slideMasters/slideMaster1.xml")]
                                                 + [(f"rId{i + 2}", REL + "/slide", f"slides/slide{i + 1}.xml") for i in range(n)]
                                                 + [(f"rId{n + 2}", REL + "/theme", "theme/theme1.xml")])),
        ("ppt/slideMasters/slideMaster1.xml", master),
        ("ppt/slideMasters/_rels/slideMaster1.xml.rels", rels([("rId1", REL + "/slideLayout", "../slideLayouts/slideLayout1.xml"),
                                                               ("rId2", REL + "/theme", "../theme/theme1.xml")])),
        ("ppt/slideLayouts/slideLayout1.xml", layout),
        ("ppt/slideLayouts/_rels/slideLayout1.xml.rels", rels([("rId1", REL + "/slideMaster", "../slideMasters/slideMaster1.xml")])),
        ("ppt/theme/theme1.xml", THEME),
        ("docProps/core.xml", core(title)),
        ("docProps/app.xml", app("Microsoft Office PowerPoint")),
    ]
    for i, text in enumerate(slide_titles, start=1):
        parts.append((f"ppt/slides/slide{i}.xml", CT + f'<p:sld {NS}><p:cSld><p:spTree>{GROUP}{title_shape(text)}</p:spTree></p:cSld>'
                      '<p:clrMapOvr><a:masterClrMapping/></p:clrMapOvr></p:sld>'))
        parts.append((f"ppt/slides/_rels/slide{i}.xml.rels", rels([("rId1", REL + "/slideLayout", "../slideLayouts/slideLayout1.xml")])))
    write(path, parts)


docx("word-basics/bao-cao.docx", "Báo cáo", [
    "Báo cáo hoạt động quý 3",
    "Cty Minh Phát đã mở thêm hai cửa hàng trong quý.",
    "Doanh thu của Cty tăng 12% so với quý trước.",
    "Cty dự kiến tuyển thêm 20 nhân viên.",
])
docx("word-basics/thu-moi.docx", "Thư mời", [
    "Thư mời dự hội nghị khách hàng",
    "Kính gửi Quý khách hàng,",
    "Trân trọng kính mời Quý khách tham dự hội nghị khách hàng năm 2026.",
])
xlsx("excel-basics/doanh-thu.xlsx", "Doanh thu", [
    ["Cửa hàng", "Doanh thu"],
    ["Hà Nội", 120],
    ["Đà Nẵng", 80],
    ["TP. Hồ Chí Minh", 200],
    ["Tổng", None],
])
pptx("powerpoint-basics/gioi-thieu.pptx", "Giới thiệu", [
    "Giới thiệu Công ty Minh Phát",
    "Sản phẩm và dịch vụ",
    "Bản nháp - không trình chiếu",
])
