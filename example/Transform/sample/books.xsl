<xsl:stylesheet version="3.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
    xmlns:xs="http://www.w3.org/2001/XMLSchema" xmlns:f="urn:books" exclude-result-prefixes="xs f">
  <xsl:strip-space elements="*"/>
  <xsl:param name="title" select="'Books'"/>
  <xsl:variable name="total" select="count(//book)"/>
  <xsl:key name="by-author" match="book" use="@author"/>
  <xsl:mode use-accumulators="seen"/>
  <xsl:accumulator name="seen" as="xs:integer" initial-value="0">
    <xsl:accumulator-rule match="book" select="$value + 1"/>
  </xsl:accumulator>

  <xsl:function name="f:price" as="xs:decimal">
    <xsl:param name="book" as="element(book)"/>
    <xsl:sequence select="xs:decimal($book/@price)"/>
  </xsl:function>

  <xsl:template match="/">
    <catalogue title="{$title}" books="{$total}">
      <xsl:apply-templates select="lib"/>
      <toc><xsl:apply-templates select="lib/book" mode="toc"><xsl:sort select="@title"/></xsl:apply-templates></toc>
      <xsl:call-template name="sum"><xsl:with-param name="books" select="//book"/></xsl:call-template>
      <xsl:for-each-group select="//book" group-by="@author">
        <xsl:sort select="current-grouping-key()" order="descending"/>
        <author name="{current-grouping-key()}" books="{count(current-group())}"/>
      </xsl:for-each-group>
      <austen><xsl:value-of select="key('by-author', 'Austen')/@title" separator=", "/></austen>
      <xsl:iterate select="//book">
        <xsl:param name="running" as="xs:decimal" select="0"/>
        <xsl:on-completion><running><xsl:value-of select="$running"/></running></xsl:on-completion>
        <xsl:next-iteration><xsl:with-param name="running" select="$running + f:price(.)"/></xsl:next-iteration>
      </xsl:iterate>
      <xsl:try>
        <xsl:value-of select="1 div 0"/>
        <xsl:catch errors="*:FOAR0001"><caught/></xsl:catch>
      </xsl:try>
      <seen><xsl:value-of select="//book[last()]/accumulator-after('seen')"/></seen>
    </catalogue>
  </xsl:template>

  <xsl:template match="book" priority="2">
    <xsl:variable name="n"><xsl:number/></xsl:variable>
    <book n="{$n}"><xsl:value-of select="@title"/></book>
  </xsl:template>

  <xsl:template match="book[@author = 'Joyce']" priority="1">never chosen</xsl:template>

  <xsl:template match="note"><xsl:apply-templates/></xsl:template>

  <xsl:template match="book" mode="toc"><entry><xsl:value-of select="upper-case(@title)"/></entry></xsl:template>

  <xsl:template name="sum">
    <xsl:param name="books" as="element(book)*"/>
    <sum><xsl:value-of select="sum($books/@price)"/></sum>
  </xsl:template>
</xsl:stylesheet>
